namespace IndexCommons.Utils
{
    /// <summary>
    /// Error logging, served by the indexing service on its pipe.
    /// </summary>
    public interface ILogging
    {
        void Error(string source, Exception ex, string message);
    }
}
