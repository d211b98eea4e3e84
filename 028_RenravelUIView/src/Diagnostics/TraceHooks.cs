using System.Diagnostics;

namespace Renravel.UI.View
{
    /// <summary>
    /// Debug-build precondition the views and view models state for their arguments.
    /// </summary>
    internal static class DebugContract
    {
        [Conditional("DEBUG")]
        public static void Requires(object value)
        {
            Debug.Assert(value != null);
        }
    }

    /// <summary>
    /// Writes the calling method's name to the trace listeners (construction of heavy views).
    /// </summary>
    internal static class Tracer
    {
        public static void Monitor()
        {
            Trace.WriteLine(new StackFrame(1).GetMethod()?.DeclaringType?.FullName);
        }
    }

    /// <summary>
    /// Writes the calling method's name to the trace listeners.
    /// </summary>
    internal static class TracePoint
    {
        public static void WriteLine()
        {
            var method = new StackFrame(1).GetMethod();
            Trace.WriteLine($"{method?.DeclaringType?.FullName}.{method?.Name}");
        }
    }
}
