/*
 * Passes each definition error, with its package context and severity, straight on to
 * MyApplicationErrors.Add.
 */
using System.Collections.Concurrent;
using VRage.Engine;
using VRage.Logging;

namespace VRage.Game;

public class MyDefinitionErrors
{
    public static void Add(IApplicationPackage context, string message, LogSeverity severity)
    {
        MyApplicationErrors.Add(context, message, severity);
    }
}
