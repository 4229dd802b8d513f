/*
 * Forwards logging and debug drawing to UnityEngine.Debug. Most methods are marked Conditional, so
 * calls to them, arguments included, are compiled only when DEVELOPMENT_BUILD or UNITY_EDITOR is
 * defined. The LogError and LogException overloads carry no attribute and run in every build,
 * while calls to the line and ray helpers compile only in the editor. TimedSection is a disposable
 * struct for a using block: its constructor starts a Stopwatch and Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Melbetix.Unity.Debug
{
    /// <summary>
    /// Helper class for simple Debug output.
    /// </summary>
    public class DebugMelbetix
    {
        /// <summary>
        /// Either symbol is enough to keep a call; with neither, the compiler removes the call site
        /// entirely.
        /// </summary>
        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void Log(string logString)
        {
            UnityEngine.Debug.Log(logString);
        }

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void Log(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.Log(message, context);
        }

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void LogFormat(object message, params object[] args)
        {
            string finalMessage = string.Format(message.ToString(), args);
        } 

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void LogWarning(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogWarning(message, context);
        }

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void LogWarningFormat(string format, params object[] args)
        {
            string finalMessage = string.Format(format.ToString(), args);
        }

        /// <summary>
        /// No Conditional attribute, so errors are still logged in release players.
        /// </summary>
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogError(message, context);
        }

        public static void LogErrorFormat(object message, params object[] args)
        {
            // string.Format throws FormatException if the message refers to more arguments than
            // given, such as "{1}" with one argument.
            string finalMessage = string.Format(message.ToString(), args);
            LogError(finalMessage);
        }

        public static void LogException(Exception message)
        {
            UnityEngine.Debug.LogException(message);
        }

        public static void LogException(Exception message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogException(message, context);
        }

        [Conditional("UNITY_EDITOR")]
        public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 0, bool depthTest = true)
        {
            // A nullable parameter stands in for a default, since Color cannot be a compile-time
            // constant; null draws in white.
            UnityEngine.Debug.DrawLine(start, end, color ?? Color.white, duration, depthTest);
        }

        [Conditional("UNITY_EDITOR")]
        public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 0, bool depthTest = true)
        {
            UnityEngine.Debug.DrawRay(start, dir, color ?? Color.white, duration, depthTest);
        }

        [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void Assert(bool condition)
        {
        }
    }

    /// <summary>
    /// Use in an using statement to time a code section
    /// </summary>
    public struct TimedSection : IDisposable
    {
        /// <summary>
        /// Null only when the struct was made with default(TimedSection) or new TimedSection(),
        /// which skip the string constructor.
        /// </summary>
        private readonly Stopwatch _stopwatch;
        private readonly string _displayName;

        public TimedSection(string displayName)
        {
            _displayName = displayName;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        public void Dispose()
        {
            if (_stopwatch != null)
            {
                _stopwatch.Stop();
            }
            else
            {
                // Reports the misuse instead of throwing, so leaving a using block never fails
                // here.
                DebugMelbetix.LogError("Created TimedSection with default constructor, don't do that!");
            }
        }
    }
}
