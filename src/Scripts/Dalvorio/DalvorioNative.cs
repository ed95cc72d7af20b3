/*
 * Declares the managed entry points into the native DalvorioUnity library. Every entry uses the
 * Cdecl calling convention. A typical flow is to initialize the library, open a file session to
 * get an opaque handle, and configure element options and the origin shift. The caller then
 * registers unmanaged callback pointers and runs one of the process calls, which report results
 * through those callbacks. The session is destroyed at the end. Strings sent to native code are
 * marshaled as ANSI. Strings coming back arrive as raw pointers that the caller must convert.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dalvorio
{
    /// <summary>
    /// Keeps a delegate and its unmanaged function pointer together in one object. As long as this
    /// helper stays referenced, the delegate cannot be garbage-collected while native code may
    /// still call through m_interopPointer. This is the same reason DalvorioNativeAdmin keeps its
    /// log callback in a static field.
    /// </summary>
    public class DelegateInteropPointerHelper
    {
        public Delegate m_delegate = null;
        public IntPtr m_interopPointer = IntPtr.Zero;

        public DelegateInteropPointerHelper(Delegate d)
        {
            m_delegate = d;
            m_interopPointer = Marshal.GetFunctionPointerForDelegate(d);
        }
    }

    public class DalvorioNative
    {
        /// <summary>
        /// Used as the library name by every import below. The runtime resolves it to the
        /// platform's own file naming when it loads the library.
        /// </summary>
        const string DalvorioUnityDllName = "DalvorioUnity";
        #region DgnPlatformInterop

        /// <summary>
        /// Takes the assets directory as an ANSI string and the log callback as a raw function
        /// pointer. With ExactSpelling false and an ANSI character set, the runtime may also try an
        /// "A"-suffixed entry name on Windows. The returned Int16 status is discarded by
        /// DalvorioNativeAdmin.Initialize.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "dalvorioAdmin_initialize", ExactSpelling = false)]
        public static extern Int16 dalvorioAdmin_initialize(string dgnAssetsDirectory, IntPtr logCallback);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioAdmin_clearCacheDirectory", ExactSpelling = false)]
        public static extern void dalvorioAdmin_clearCacheDirectory();

        /// <summary>
        /// Returns an opaque session handle that every dalvorioSession call takes as its first
        /// argument. It is passed back to destroyFileSession to end the session.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "dalvorioSession_createFileSession", ExactSpelling = false)]
        public static extern IntPtr dalvorioSession_createFileSession(string fileName);

        /// <summary>
        /// Takes the session handle from createFileSession. The handle must not be used after this
        /// call.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_destroyFileSession", ExactSpelling = false)]
        public static extern void dalvorioSession_destroyFileSession(IntPtr session);

        /// <summary>
        /// The three offsets are ref parameters, so the caller supplies storage and the native side
        /// writes the values into it. The setter takes the same three values by value.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_getGlobalOriginShift", ExactSpelling = false)]
        public static extern void dalvorioSession_getGlobalOriginShift(IntPtr session, ref Int64 xOffset, ref Int64 yOffset, ref Int64 zOffset);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_setGlobalOriginShift", ExactSpelling = false)]
        public static extern void dalvorioSession_setGlobalOriginShift(IntPtr session, Int64 xOffset, Int64 yOffset, Int64 zOffset);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "dalvorioSession_setActiveView", ExactSpelling = false)]
        public static extern void dalvorioSession_setActiveView(IntPtr session, string viewName);


        /// <summary>
        /// Returns a raw pointer rather than a string, so the caller converts it. For example,
        /// Marshal.PtrToStringAnsi converts it the same way the log callback does.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_getActiveView", ExactSpelling = false)]
        public static extern IntPtr dalvorioSession_getActiveView(IntPtr session);
        

        /// <summary>
        /// Boolean-like flags in this API are passed as Int16, which fixes their width at 16 bits.
        /// A bool parameter would instead be marshaled with the runtime's default bool size.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_setFilterBasedOnActiveView", ExactSpelling = false)]
        public static extern void dalvorioSession_setFilterBasedOnActiveView(IntPtr session, Int16 doFilter);

        /// <summary>
        /// Returns an options handle. The dalvorioElementOptions setters below take a handle as
        /// their first argument, and the import mode and double-sided mode are plain Int32 codes.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_getDefaultElementOptions", ExactSpelling = false)]
        public static extern IntPtr dalvorioSession_getDefaultElementOptions(IntPtr session);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setElementImportMode", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setElementImportMode(IntPtr session, Int32 mode);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setDoubleSidedMode", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setDoubleSidedMode(IntPtr session, Int32 mode);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setGenerateTangents", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setGenerateTangents(IntPtr session, Int16 doGenerate);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setChordTolerance", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setChordTolerance(IntPtr session, float tolerance);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setAngleTolerance", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setAngleTolerance(IntPtr session, float tolerance);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElementOptions_setAllowDecimation", ExactSpelling = false)]
        public static extern void dalvorioElementOptions_setAllowDecimation(IntPtr session, Int16 allowDecimation);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processAllElements", ExactSpelling = false)]
        public static extern void dalvorioSession_processAllElements(IntPtr session);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processElement", ExactSpelling = false)]
        public static extern void dalvorioSession_processElement(IntPtr session, Int64 elementId);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_clearElementCallbacks", ExactSpelling = false)]
        public static extern void dalvorioSession_clearElementCallbacks(IntPtr session);

        /// <summary>
        /// Registers eight unmanaged callback pointers in one call. Each pointer must come from
        /// GetFunctionPointerForDelegate, for example through DelegateInteropPointerHelper. Each
        /// delegate must stay referenced for as long as native code may invoke it.
        /// clearElementCallbacks takes only the session.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_setElementCallbacks", ExactSpelling = false)]
        public static extern void dalvorioSession_setElementCallbacks(
            IntPtr session,
            IntPtr rangeCb, 
            IntPtr symbologyCb, 
            IntPtr beginElementCb, 
            IntPtr endElementCb, 
            IntPtr beginCombinedElementsCb, 
            IntPtr endCombinedElementsCb,
            IntPtr meshVertexCb,
            IntPtr meshIndicesCb);

        /// <summary>
        /// These process calls take the callback to invoke directly, rather than reading callbacks
        /// registered earlier.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processViews", ExactSpelling = false)]
        public static extern void dalvorioSession_processViews(IntPtr session, IntPtr viewCb);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processLevels", ExactSpelling = false)]
        public static extern void dalvorioSession_processLevels(IntPtr session, IntPtr levelCb);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processColors", ExactSpelling = false)]
        public static extern void dalvorioSession_processColors(IntPtr session, IntPtr colorCb);

        /// <summary>
        /// Takes two callback pointers, one for primary classes and one for properties.
        /// dalvorioElement_processECInstanceData uses the same pair for a single element.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_processECSchemas", ExactSpelling = false)]
        public static extern void dalvorioSession_processECSchemas(IntPtr session, IntPtr primaryClassCb, IntPtr propertyCb);

        /// <summary>
        /// The result is written through the ref elementId. The provenance file id and element id
        /// go in by value, matching what dalvorioElement_getProvenance writes out.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_getElementIdFromProvenance", ExactSpelling = false)]
        public static extern void dalvorioSession_getElementIdFromProvenance(IntPtr session, ref Int64 elementId, Int64 provenanceFileId, Int64 provenanceElementId);

        /// <summary>
        /// The progress callback pointer must stay valid until clearProgressCallback is called for
        /// the same session.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_setProgressCallback", ExactSpelling = false)]
        public static extern void dalvorioSession_setProgressCallback(IntPtr session, IntPtr progressCb);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioSession_clearProgressCallback", ExactSpelling = false)]
        public static extern void dalvorioSession_clearProgressCallback(IntPtr session);

        /// <summary>
        /// Element getters take an element handle and write into caller-provided ref structs or
        /// integers. The name getters return raw string pointers.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getCenter", ExactSpelling = false)]
        public static extern void dalvorioElement_getCenter(IntPtr element, ref InteropVector3 center);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getID", ExactSpelling = false)]
        public static extern void dalvorioElement_getID(IntPtr element, ref Int64 elementId);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getProvenance", ExactSpelling = false)]
        public static extern void dalvorioElement_getProvenance(IntPtr element, ref Int64 fileId, ref Int64 elementId);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getLevelName", ExactSpelling = false)]
        public static extern IntPtr dalvorioElement_getLevelName(IntPtr element);
        
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getCellName", ExactSpelling = false)]
        public static extern IntPtr dalvorioElement_getCellName(IntPtr element);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_getColor", ExactSpelling = false)]
        public static extern void dalvorioElement_getColor(IntPtr element, ref InteropColor color);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioElement_processECInstanceData", ExactSpelling = false)]
        public static extern void dalvorioElement_processECInstanceData(IntPtr element, IntPtr ecPrimaryClassCb, IntPtr ecPropertyCb);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioView_getName", ExactSpelling = false)]
        public static extern IntPtr dalvorioView_getName(IntPtr view);

        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioView_getTransform", ExactSpelling = false)]
        public static extern void dalvorioView_getTransform(IntPtr view, ref InteropVector3 position, ref InteropVector3 forward, ref InteropVector3 up);

        /// <summary>
        /// The orthographic flag comes back as an Int16 through a ref parameter. The orthographic
        /// size and field of view are written as floats alongside it.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioView_getLensInfo", ExactSpelling = false)]
        public static extern void dalvorioView_getLensInfo(IntPtr view, ref Int16 isOrthographic, ref float orthographicSize, ref float fieldOfView);

        /// <summary>
        /// Returns the level name as a raw pointer for the caller to convert.
        /// </summary>
        [DllImport(DalvorioUnityDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dalvorioLevel_getName", ExactSpelling = false)]
        public static extern IntPtr dalvorioLevel_getName(IntPtr level);

        #endregion
    }
}
