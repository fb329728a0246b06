namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The response code of a handler's answer.
    /// </summary>
    public enum CommandResponse : short
    {
        FAILED = 0,
        SUCCEEDED = 1,
    }
}
