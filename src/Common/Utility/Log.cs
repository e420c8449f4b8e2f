namespace Renlerio.Common.Utility
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Writes log and diagnostic messages through System.Diagnostics.Trace, so the host decides
    /// where they go by its trace listeners.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Diagnostic flags; a diagnostic message is written when its flag is not 0.
        /// </summary>
        public static class DiagnosticFlag
        {
            public const int Console = 1;
        }

        /// <summary>
        /// Writes the message when the flag is on.
        /// </summary>
        public static void WriteDiagIf(int flag, string message)
        {
            if (flag != 0)
            {
                Trace.WriteLine(message, "Diagnostic");
            }
        }

        /// <summary>
        /// Builds the message only when the flag is on; a null message writes nothing.
        /// </summary>
        public static void WriteDiagIf(int flag, Func<string> message, string title = "Diagnostic")
        {
            if (flag != 0)
            {
                var text = message();
                if (text != null)
                {
                    Trace.WriteLine(text, title);
                }
            }
        }

        public static void Write(string message, string title = "Information")
        {
            Trace.WriteLine(message, title);
        }

        /// <summary>
        /// Writes the message followed by the exception with its inner exceptions and stack.
        /// </summary>
        public static void WriteException(Exception exception, string message)
        {
            Trace.WriteLine(message + Environment.NewLine + exception, "Error");
        }
    }
}
