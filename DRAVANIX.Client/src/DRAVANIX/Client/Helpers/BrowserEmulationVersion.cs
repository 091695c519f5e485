namespace DRAVANIX.Client.Helpers
{
    /// <summary>
    /// Each value is a number of the form major version times 1000, with a small step for the
    /// standards and edge variants. For example, 11001 is the IE 11 edge mode.
    /// </summary>
    public enum BrowserEmulationVersion
    {
        /// <summary>
        /// Default is the default mode for the web browser control, which depends on the !DOCTYPE directive. 
        /// </summary>
        Default = 0,

        /// <summary>
        /// Internet Explorer 7 Standards mode.
        /// </summary>
        Version7 = 7000,

        /// <summary>
        /// Internet Explorer 8.
        /// </summary>
        Version8 = 8000,

        /// <summary>
        /// Internet Explorer 8 Standards mode.
        /// </summary>
        Version8Standards = 8888,

        /// <summary>
        /// Internet Explorer 9.
        /// </summary>
        Version9 = 9000,

        /// <summary>
        /// Internet Explorer 9 Standards mode.
        /// </summary>
        Version9Standards = 9999,

        /// <summary>
        /// Internet Explorer 10.
        /// </summary>
        Version10 = 10000,

        /// <summary>
        /// Internet Explorer 10 Standards mode.
        /// </summary>
        Version10Standards = 10001,

        /// <summary>
        /// Internet Explorer 11.
        /// </summary>
        Version11 = 11000,

        /// <summary>
        /// Internet Explorer 11 Edge mode.
        /// </summary>
        Version11Edge = 11001
    }
}
