/*
 * LogEntity holds one record and formats it as a pipe-separated line. ZallevelLogger builds such
 * records, tagged with the calling class and method, and hands them to OnReceiveLog, storing
 * nothing itself. The DumpToConsole overloads skip that path and write straight to the Unity
 * console.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Zallevel.Unity
{
    public class LogEntity
    {
        public DateTime Timestamp;

        public LogLevel Level;

        public string ClassName;

        public string MethodName;

        public object Message;

        public LogEntity(LogLevel level, DateTime timestamp, string className, string methodName, object message)
        {
            this.Level = level;
            this.Timestamp = timestamp;
            this.ClassName = className;
            this.MethodName = methodName;
            this.Message = message;
        }

        public override string ToString()
        {
            // Gives, for example, "... 12:00:00.123 | Error | Namespace.Class.Method | text", with
            // Message formatted through its ToString.
            return string.Format("{0} | {1} | {2}.{3} | {4}", new object[]
                {
                    Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Level.ToString(),
                    ClassName,
                    MethodName,
                    Message
                });
        }
    }

    public class ZallevelLogger
    {
        public static bool Enabled = true;
        public static LogLevel Level = LogLevel.Trace;

        /// <summary>
        /// A public delegate field, not an event: assigning with = replaces every earlier
        /// subscriber, and with none attached entries are dropped.
        /// </summary>
        public static Action<LogEntity> OnReceiveLog;

        public static void Log(LogLevel level, object obj)
        {
            if (Enabled)
            {
                // An entry passes only when its level's enum value is not above Level's.
                if (level <= Level)
                {
                    // Frame 1 is the direct caller of Log, whose declaring type and name fill
                    // ClassName and MethodName.
                    StackFrame stackFrame = new StackFrame(1);
                    System.Reflection.MethodBase methodBase = stackFrame.GetMethod();
                    string FullClassName = methodBase.DeclaringType.FullName;
                    string MethodName = methodBase.Name;
                    LogEntity e = new LogEntity(level, DateTime.Now, FullClassName, MethodName, obj);
                    OnReceiveLog?.Invoke(e);
                }
            }
        }

        public static void DumpToConsole(string format, object obj)
        {
            string json = JsonUtility.ToJson(obj, true);
            Debug.LogFormat(format, json);
        }

        /// <summary>
        /// Chosen at compile time for string arguments, so strings print as they are instead of
        /// going through JsonUtility.
        /// </summary>
        public static void DumpToConsole(string format, string obj)
        {
            Debug.LogFormat(format, obj);
        }

        public static void DumpToConsole(string obj)
        {
            Debug.Log(obj);
        }

        public static void DumpToConsole(object obj)
        {
            string json = JsonUtility.ToJson(obj, true);
            Debug.Log(json);
        }
    }
}
