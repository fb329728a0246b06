namespace CHCommonTcp.Model
{
    /// <summary>
    /// A file in transfer.
    /// </summary>
    public class FileTransInformation
    {
    }
}
