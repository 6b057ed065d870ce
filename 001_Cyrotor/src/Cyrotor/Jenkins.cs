namespace Cyrotor
{
    /// <summary>
    /// Provides access to jenkins related information.
    /// </summary>
    public static class Jenkins
    { 
        /// <summary>
        /// Logs the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public static void Log(string format, params object[] args)
        {
            // The prefix joins the format before String.Format runs, so placeholders still index
            // args and literal braces must be doubled.
            System.Console.WriteLine(string.Format("Log>" + format, args));
            Diagnostics.Log(Diagnostics.Flags.Jenkins, format, args);
        }

        /// <summary>
        /// Sets the variable.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetVariable(string name, string value)
        {
            // Name and value are written raw, so a newline in either splits the line.
            System.Console.WriteLine(string.Format("Var>{0}={1}", name, value));
            Diagnostics.Log(Diagnostics.Flags.Jenkins, "Set Jenkins variable: {0}={1}", name, value);
        }
    }
}
