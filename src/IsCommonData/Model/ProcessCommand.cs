namespace IsCommonData.Model
{
    /// <summary>
    /// File type of a command to run.
    /// </summary>
    public class ProcessCommand
    {
    }
}
