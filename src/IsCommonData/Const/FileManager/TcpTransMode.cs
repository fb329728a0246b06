namespace IsCommonData.Const.FileManager
{
    /// <summary>
    /// How a file is sent: the first time, or to recover it.
    /// </summary>
    public enum TcpTransMode
    {
        Regular,
        Recovery,
    }
}
