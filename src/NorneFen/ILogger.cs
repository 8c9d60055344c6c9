/*
 * Declares a logging sink with an enabled switch, and an entry point that takes a Unity LogType,
 * the message and its stack trace.
 */
using UnityEngine;

namespace NorneFen
{
    public interface ILogger
    {
        bool _loggerEnabled { get; }
        void _Log(LogType logType, string condition, string stackTrace);
    }
}
