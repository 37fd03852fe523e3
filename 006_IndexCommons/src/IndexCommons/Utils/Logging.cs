using Serilog;

namespace IndexCommons.Utils
{
    /// <summary>
    /// Writes errors to Serilog's static logger; an exception sent over the pipe arrives as null.
    /// </summary>
    public class Logging : ILogging
    {
        public void Error(string source, Exception ex, string message)
        {
            Log.Error(ex, "{Source}: {Message}", source, message);
        }
    }
}
