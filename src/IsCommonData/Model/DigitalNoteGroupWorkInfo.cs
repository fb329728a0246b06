namespace IsCommonData.Model
{
    /// <summary>
    /// What a group work is started with.
    /// </summary>
    public class DigitalNoteGroupWorkInfo
    {
    }
}
