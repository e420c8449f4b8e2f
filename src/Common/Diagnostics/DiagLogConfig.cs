namespace Renlerio.Common.Diagnostics
{
    /// <summary>
    /// Diagnostic switches, passed as the flag of Log.WriteDiagIf; 0 is off.
    /// </summary>
    public static class DiagLogConfig
    {
        /// <summary>
        /// Gets or sets the switch for diagnostics of record processing, such as property mapping.
        /// </summary>
        public static int ProcessingSwitch { get; set; }
    }
}
