/*
 * Routes the library's log messages to Unity's console with a "Hyperion: " prefix, filtered by a
 * level and a switch held on a single scene instance. The instance is claimed in Awake, and every
 * static method goes through Print, which drops all output while no instance exists. PrintThis and
 * RequiredPlatform read the calling method from the stack trace so they can name it in the
 * message.
 */
using UnityEngine;
using System;
using System.Linq;

namespace HyperionApi
{
    public class DebugTools : MonoBehaviour
    {
        public static DebugTools Instance;
        public LogLevel logLevel;
        public bool calrolioLog = true;
        public void Start()
        {
            if (!Instance)
                Instance = this;
        }
        void Awake()
        {
            if (!Instance)
                Instance = this;
            else
            {
                // Destroys the whole GameObject that carries the duplicate, keeping the first
                // instance.
                Destroy(gameObject);
                return;
            }
        }
        /// <summary>
        /// Order matters: Print compares levels numerically, so a message passes only if its level
        /// is at or below the configured one.
        /// </summary>
        public enum LogLevel {
            Disabled,
            Error,
            Warning,
            Info,
            Debug,
            Trace
        }
        public static void Print(String message, LogLevel logLevel = LogLevel.Info)
        {
            // Example: with logLevel Warning, an Error message prints through LogError, while Info
            // and Trace messages are dropped.
            if (!Instance || !Instance.calrolioLog || logLevel > Instance.logLevel)
                return;
            if (logLevel == LogLevel.Error)
                UnityEngine.Debug.LogError("Hyperion: " + message);
            else if (logLevel == LogLevel.Warning)
                UnityEngine.Debug.LogWarning("Hyperion: " + message);
            else
                UnityEngine.Debug.Log("Hyperion: " + message);
        }

        public static void PrintThis()
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            // Frame 1 is the method that called PrintThis, not PrintThis itself.
            System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(1);
            string methodContainer = stackFrame.GetMethod().DeclaringType.Name;
            Print(methodContainer + "." + stackFrame.GetMethod().Name, LogLevel.Trace);
        }

        public static void RequiredServices(string serviceName)
        {
            Print("Add service: " + serviceName + " in Hyperion > Service Settings > " + serviceName, LogLevel.Error);
        }

        public static void RequiredPlatform(string platform)
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(1);
            string struggleMethodName = stackFrame.GetMethod().Name + "() from " + stackFrame.GetMethod().DeclaringType.Name;

            Print(platform + " needed for function: " + struggleMethodName, LogLevel.Error);
        }
    }

}
