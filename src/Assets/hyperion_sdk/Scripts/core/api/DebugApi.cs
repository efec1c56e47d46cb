/*
 * Filters SDK messages by severity and routes them to Unity's error, warning or plain log, each
 * prefixed with the SDK's name.
 */
using UnityEngine;

namespace HyperionApi
{
	// The SDK's log: messages up to the configured level go to the console.
	public static class DebugApi
	{
		public enum LogLevel
		{
			Disabled,
			Fatal,
			Error,
			Warning,
			Info,
			Trace
		}

		public static void LogTrace(string message) { Log(LogLevel.Trace, message); }
		public static void LogInfo(string message) { Log(LogLevel.Info, message); }
		public static void LogWarning(string message) { Log(LogLevel.Warning, message); }
		public static void LogError(string message) { Log(LogLevel.Error, message); }
		public static void LogFatal(string message) { Log(LogLevel.Fatal, message); }

		static void Log(LogLevel level, string message)
		{
			// Without a configuration object the threshold is Warning: Info (4) is above Warning
			// (3) and dropped, while Error (2) passes. A configured Disabled (0) drops every
			// message.
			LogLevel configured = HConfiguration.Instance == null ? LogLevel.Warning : HConfiguration.Instance.loggingLevel;
			if (level > configured)
				return;
			if (level <= LogLevel.Error)
				Debug.LogError("Hyperion: " + message);
			else if (level == LogLevel.Warning)
				Debug.LogWarning("Hyperion: " + message);
			else
				Debug.Log("Hyperion: " + message);
		}
	}
}
