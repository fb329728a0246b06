namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The handlers of the Management commands.
    /// </summary>
    public class ManagementHandler : TcpCommandHandler
    {
        #region Constructor

        public ManagementHandler(CommandManagerBase manager)
            : base(manager)
        {
            Target = CommandCode.GetTarget("Management");
        }

        #endregion
    }
}
