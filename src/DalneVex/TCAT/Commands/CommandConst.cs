namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// Levels of the handlers' Debug log.
    /// </summary>
    public static class CommandConst
    {
        public const int LOG_BEGIN = 6;
    }

    /// <summary>
    /// Levels of the handlers' Debug log.
    /// </summary>
    public static class CommandLevel
    {
        public const int Method = 6;
        public const int Line = 9;
    }

    /// <summary>
    /// Levels of the handlers' Error log.
    /// </summary>
    public enum LogCommon
    {
        Error = 1,
    }
}
