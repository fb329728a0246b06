namespace IsCommonData.Data
{
    /// <summary>
    /// Handler targets (the high byte of a command code).
    /// </summary>
    public enum TCAT_TARGET : uint
    {
        CmdImage = 0x07000000u,
    }
}
