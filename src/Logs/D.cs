namespace bralafen.Logs
{
    public class D
    {
        /// <summary>
        /// Writes the message to the debug output.
        /// </summary>
        public static void WriteLine(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
