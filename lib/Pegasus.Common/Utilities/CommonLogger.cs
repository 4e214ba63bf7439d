using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Pegasus.Common.Utilities;

public static class CommonLogger
{
    /// <summary>
    /// Set by the host; while none is set, loggers discard what they are given.
    /// </summary>
    public static ILoggerFactory LoggerFactory { get; set; }

    public static ILogger GetCurrent(Type type)
    {
        return (LoggerFactory ?? NullLoggerFactory.Instance).CreateLogger(type);
    }
}

public static class EnumExtensions
{
    /// <summary>
    /// The member's [Description] text, else its name.
    /// </summary>
    public static string ToDisplayString(this Enum value)
    {
        var description = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
        return description?.Description ?? value.ToString();
    }
}
