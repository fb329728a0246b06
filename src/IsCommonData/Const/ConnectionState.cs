namespace IsCommonData.Const
{
    /// <summary>
    /// State of the connection to the root server.
    /// </summary>
    public enum ConnectionState
    {
        Closed,
        Others,
    }
}
