/*
 * Routes Info, Warning and Error calls through a replaceable static writer; the default writer
 * drops messages above Verbosity and sends the rest to the Unity console at matching severity.
 */
using UnityEngine;

namespace Dalvorio
{
	public class DalvorioLogger
	{
		public enum LogLevel
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Info = 3,
		}
		
		public interface ILogWriter
		{
			void LogMessage(LogLevel level, string message, Object obj);
		}
		
		public class DefaultLogWriter : ILogWriter
		{
			/// <summary>
			/// Higher Verbosity admits more: at Warning (2), Error and Warning pass but Info (3) is
			/// dropped, and None (0) drops all.
			/// </summary>
			public void LogMessage(LogLevel level, string message, Object obj)
			{
				// Write a message based on the current verbosity
				if (s_verbosity >= level)
				{
					// We are only writing errors
					if (level == LogLevel.Error)
					{
						if (obj != null)
							Debug.LogError(message, obj);
						else
							Debug.LogError(message);
					}
					// We are only writing warnings and higher
					else if (level == LogLevel.Warning)
					{
						if (obj != null)
							Debug.LogWarning(message, obj);
						else
							Debug.LogWarning(message);
					}
					// We are writing all messages
					else
					{
						if (obj != null)
							Debug.Log(message, obj);
						else
							Debug.Log(message);
					}
				}
			}
		}
		
		static private ILogWriter s_logWriter;
		static private LogLevel s_verbosity;
		
		/// <summary>
		/// Runs before first use, so logging needs no setup and starts at Info, passing every
		/// level.
		/// </summary>
		static DalvorioLogger()
		{
			LogWriter = new DefaultLogWriter();
			Verbosity = LogLevel.Info;
		}
		
		/// <summary>
		/// DefaultLogWriter applies Verbosity itself, so a replacement writer does its own
		/// filtering.
		/// </summary>
		static public ILogWriter LogWriter
		{
			get { return s_logWriter; }
			set { s_logWriter = value; }
		}
		
		static public LogLevel Verbosity
		{
			get { return s_verbosity; }
			set { s_verbosity = value; }
		}
		
		static public void Info(string message, Object obj)
		{
			s_logWriter.LogMessage(LogLevel.Info, message, obj);
		}
		/// <summary>
		/// Passes null, which the default writer logs without a context object.
		/// </summary>
		static public void Info(string message)
		{
			Info(message, null);
		}
		static public void Warning(string message, Object obj)
		{
			s_logWriter.LogMessage(LogLevel.Warning, message, obj);
		}
		static public void Warning(string message)
		{
			Warning(message, null);
		}
		static public void Error(string message, Object obj)
		{
			s_logWriter.LogMessage(LogLevel.Error, message, obj);
		}
		static public void Error(string message)
		{
			Error(message, null);
		}
	}
}
