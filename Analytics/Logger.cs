using System;
using System.Diagnostics;
using System.Reflection;

namespace Analytics
{
	/// <summary>
	/// Wrapper class around built-in logging mechanism in the SDK.
	/// </summary>
	internal class Logger
	{
		/// <summary>
		/// The acceptable values that can be logged with this object.
		/// </summary>
		public enum LogLevel
		{
			/// <summary>
			/// A level of logging for debugging messages.
			/// </summary>
			Debug,

			/// <summary>
			/// A level of logging for warnings.
			/// </summary>
			Warning,
			Error,

			/// <summary>
			/// A level of logging for verbose messages.
			/// </summary>
			Verbose
		}

		/// <summary>
		/// The default logging level.
		/// </summary>
		private static readonly LogLevel DefaultLogLevel = LogLevel.Warning;

		/// <summary>
		/// Whether to throw asserts for flag-only methods that are not officially supported.
		/// </summary>
		private static readonly bool ThrowUnsupportedAsserts = false;

		/// <summary>
		/// The filename and path of the log file.
		/// </summary>
		public static readonly string LogFilePath = StringLookup.GetString(2555);

		/// <summary>
		/// The default waiting timeout in milliseconds for a lock.
		/// </summary>
		private static readonly int LockTimeoutMilliseconds = 5000;

		public Logger()
		{
		}

		/// <summary>
		/// Logs a message at the default level.
		/// </summary>
		/// <param name="message"></param>
		public static void Log(string message)
		{
			// Passes Warning explicitly, which matches DefaultLogLevel.
			Log(LogLevel.Warning, message);
		}

		/// <summary>
		/// Logs a message with the specified logging level. Logging is disabled in this build.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="message"></param>
		public static void Log(LogLevel level, string message)
		{
		}

		/// <summary>
		/// Asserts a condition with the default message.
		/// </summary>
		/// <param name="condition"></param>
		public static void Assert(bool condition)
		{
			Assert(condition, StringLookup.GetString(2503));
		}

		/// <summary>
		/// Asserts a condition with the given message. Asserting is disabled in this build.
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="message"></param>
		public static void Assert(bool condition, string message)
		{
		}

		/// <summary>
		/// Gets the name of the type and method that made the logging call.
		/// </summary>
		/// <returns></returns>
		private static string GetCallerName()
		{
			// trace where the logging call came from
			StackTrace stackTrace = new StackTrace();

			// iterate through frames until finding one that isn't this class
			StackFrame stackFrame = null;
			// Frame 0 is this method, so the search starts at 1. Frame 0 also supplies Logger's
			// own type name for the comparison.
			for (int i = 1; i < stackTrace.FrameCount; ++i)
			{
				// Uses Contains rather than equality, so nested types of Logger, whose full names
				// start with Logger's, are skipped as well.
				if (stackTrace.GetFrame(i).GetMethod().DeclaringType.FullName.Contains(stackTrace.GetFrame(0).GetMethod().DeclaringType.FullName) == false)
				{
					stackFrame = stackTrace.GetFrame(i);
					break;
				}
			}

			// if we couldn't find one, defer to the outermost frame
			if (stackFrame == null)
				stackFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);

			return stackFrame.GetMethod().DeclaringType.FullName + StringLookup.GetString(2552) + stackFrame.GetMethod().Name;
		}
	}
}
