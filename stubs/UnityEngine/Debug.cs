// Part of the stand-in for the Unity engine: Debug logging to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, Str(message), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), Environment.StackTrace); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string condition, string stackTrace)
        {
            if (type == LogType.Log) Console.Out.WriteLine(condition);
            else Console.Error.WriteLine(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
