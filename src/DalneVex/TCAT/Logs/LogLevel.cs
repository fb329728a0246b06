namespace DalneVex.TCAT.Logs
{
    /// <summary>
    /// Levels of the handlers' Debug log.
    /// </summary>
    public static class LogLevel
    {
        public const int INFORMATION = 9;
        public const int DEBUG = 7;
    }
}
