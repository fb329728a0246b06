using System;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// What a command's body holds, as its sender describes it.
    /// </summary>
    [Flags]
    public enum CommandDataType
    {
        None = 0,
        Json = 0x01,
        JSON = Json,
        TextJson = 0x02,
        PARAM_STR = 0x04,
        PARAM_STR_BLOB = 0x08,
        Binary = 0x10,
        Compressed = 0x20,
        OpeNotePage = 0x40,
        RESPONSE = 0x80,
    }
}
