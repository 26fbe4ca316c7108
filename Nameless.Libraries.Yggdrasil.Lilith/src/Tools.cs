namespace Nameless.Libraries.Yggdrasil.Lilith
{
    /// <summary>
    /// General tools.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Writes an exception message into the error format that holds {0}.
        /// </summary>
        /// <param name="format">The error format.</param>
        /// <param name="message">The exception message.</param>
        /// <returns>The formatted error.</returns>
        public static string FormatException(string format, string message)
        {
            return string.Format(format, message);
        }
    }
}
