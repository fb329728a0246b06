namespace DalneVex.TCAT.Data
{
    /// <summary>
    /// The role of a node. Each role goes by several names; the role's value is its bit in a CommandType.
    /// </summary>
    public enum RunType : byte
    {
        /// <summary>
        /// The notice bit that is OR-ed into a command type (CommandType.Notify).
        /// </summary>
        CLIENT = 0x04,

        /// <summary>
        /// The teacher.
        /// </summary>
        Teacher = 0x10,
        Monitoring = Teacher,
        MCT = Teacher,
        Server = Teacher,
        SERVER = Teacher,
        Leader = Teacher,

        /// <summary>
        /// A student's tablet.
        /// </summary>
        NetworkTablet = 0x20,
        Controller = NetworkTablet,
        Client = NetworkTablet,
        LOCAL = NetworkTablet,
        SchoolServer = NetworkTablet,
        Execution = NetworkTablet,

        /// <summary>
        /// The classroom root server.
        /// </summary>
        TCAT_ROOT = 0x40,
        NetworkServer = TCAT_ROOT,
    }
}
