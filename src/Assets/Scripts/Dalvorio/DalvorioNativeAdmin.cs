/*
 * Starts the native library and routes its log output into DalvorioLogger. Initialize wraps a
 * managed handler in an unmanaged function pointer and hands it, with the assets folder path, to
 * the native initializer. ClearCacheDirectory forwards straight to native code.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Dalvorio
{
    public class DalvorioNativeAdmin
    {
        /// <summary>
        /// These are static fields because a pointer from GetFunctionPointerForDelegate does not
        /// keep its delegate alive. If the delegate were garbage-collected, later native log calls
        /// would jump into freed code.
        /// </summary>
        private static IntPtr m_interopLogCallback;
        private delegate void LogCallback(int logLevel, IntPtr msgPtr);
        private static LogCallback m_logCallback;
        private static string DgnPlatformAssetsDirectory
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "DalvorioDgnAssets"); }
        }

        public static void Initialize()
        {
            m_logCallback = (int logLevel, IntPtr msgPtr) =>
            { 
                string managedString = Marshal.PtrToStringAnsi(msgPtr);
                // The native side sends a raw int, so values outside Error, Warning and Info are
                // still logged as errors, with the message kept.
                switch ((DalvorioLogger.LogLevel)logLevel)
                {
                    case DalvorioLogger.LogLevel.Error:
                        DalvorioLogger.Error(managedString);
                        break;
                    case DalvorioLogger.LogLevel.Warning:
                        DalvorioLogger.Warning(managedString);
                        break;
                    case DalvorioLogger.LogLevel.Info:
                        DalvorioLogger.Info(managedString);
                        break;

                    case DalvorioLogger.LogLevel.None:
                    default:
                        DalvorioLogger.Error("Invalid logging level for msg: " + managedString);
                        break;
                }
            };
            m_interopLogCallback = Marshal.GetFunctionPointerForDelegate(m_logCallback);
            DalvorioNative.dalvorioAdmin_initialize(DgnPlatformAssetsDirectory, m_interopLogCallback);
        }

        public static void ClearCacheDirectory()
        {
            DalvorioNative.dalvorioAdmin_clearCacheDirectory();
        }
    }
}
