namespace IsCommonData.Const
{
    /// <summary>
    /// State that the teacher puts a tablet in.
    /// </summary>
    public enum StudentStateType
    {
        Lock,
        Unlock,
        WebLock,
        WebUnlock,
        PrinterLock,
        PrinterUnlock,
    }
}
