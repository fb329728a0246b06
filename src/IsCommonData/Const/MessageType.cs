namespace IsCommonData.Const
{
    /// <summary>
    /// Kind of a short message.
    /// </summary>
    public enum MessageType
    {
        Normal,
        WARNING,
        NOTIFY,
    }
}
