// Stand-in for the Sage.Diagnostics assembly, so this library builds and runs without it.
using System;
using System.Diagnostics;

namespace Sage.Diagnostics
{
    public static class InfoTrace
    {
        public static void WriteLine(object source, string message)
        {
            Trace.WriteLine(message, source.GetType().Name);
        }
    }

    public static class ErrorTrace
    {
        public static void WriteLine(object source, string message)
        {
            Trace.WriteLine(message, source.GetType().Name);
        }
    }

    public static class ArgumentValidator
    {
        public static void ValidateNonNullReference(object value, string name, string source)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
