namespace IsCommonData.Const.FileManager
{
    /// <summary>
    /// What was sent: a file or a digital note.
    /// </summary>
    public enum TcpTransTarget
    {
        File,
        DigitalNote,
    }
}
