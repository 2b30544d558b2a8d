using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
	///<summary>
	/// Writes each message as a line to standard error: level, event name, message and the exception.
	/// Debug and Info messages are written only when their event is on.
	///</summary>
	public static class Log
	{
		static void Write(string level, BaseLogEvent logEvent, string message, Exception e)
		{
			Console.Error.WriteLine("{0} {1}: {2}{3}", level, logEvent.Name, message, e == null ? "" : Environment.NewLine + e);
		}

		public static void LogDebug(BaseLogEvent logEvent, string message)
		{
			if (logEvent.IsOn)
				Write("DEBUG", logEvent, message, null);
		}

		public static void LogInfo(BaseLogEvent logEvent, string message)
		{
			if (logEvent.IsOn)
				Write("INFO", logEvent, message, null);
		}

		public static void LogInfoAlways(BaseLogEvent logEvent, string message, Exception e = null)
		{
			Write("INFO", logEvent, message, e);
		}

		public static void LogWarning(BaseLogEvent logEvent, string message, Exception e = null)
		{
			Write("WARNING", logEvent, message, e);
		}

		public static void LogFailed(BaseLogEvent logEvent, string message, Exception e = null)
		{
			Write("FAILED", logEvent, message, e);
		}

		public static void LogNonRecoverableError(BaseLogEvent logEvent, string message, Exception e = null)
		{
			Write("NON-RECOVERABLE ERROR", logEvent, message, e);
		}

		public static void LogUserRecoverableError(BaseLogEvent logEvent, string message, Exception e = null)
		{
			Write("USER-RECOVERABLE ERROR", logEvent, message, e);
		}
	}
}
