namespace bralafen.Logs
{
    public class D
    {
        /// <summary>
        /// The body is empty, so every log line passed here is discarded, including the settings
        /// dumps that contain session and password fields.
        /// </summary>
        public static void WriteLine(string message)
        {
        }
    }
}
