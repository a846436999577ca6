/*
 * Every constructor forwards to InitializationException, so a catch for that base type also
 * catches this one.
 */
using System;
using System.Runtime.CompilerServices;
using VRage.Components;

namespace VRage.Game;

/// <inheritdoc />
/// <remarks>Kept for backwards compatibility.</remarks>
[Obsolete("Use InitializationException instead.")]
public class MyDefinitionException : InitializationException
{
    public MyDefinitionException(Exception e) : base(e) { }
    public MyDefinitionException(string message) : base(message) { }
    /// <summary>
    /// These format overloads do not format here. They wrap the format and its arguments in a
    /// FormattableString via FormattableStringFactory.Create and pass it to the base constructor.
    /// </summary>
    public MyDefinitionException(string format, string arg0) : base(FormattableStringFactory.Create(format, arg0)) { }
    public MyDefinitionException(string format, string arg0, string arg1) : base(FormattableStringFactory.Create(format, arg0, arg1)) { }
    public MyDefinitionException(string format, string arg0, string arg1, string arg2) : base(FormattableStringFactory.Create(format, arg0, arg1, arg2)) { }
    public MyDefinitionException(string format, params object[] args) : base(FormattableStringFactory.Create(format, args)) { }
}
