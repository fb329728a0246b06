namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The handlers of the Application commands.
    /// </summary>
    public class ApplicationHandler : TcpCommandHandler
    {
        #region Constructor

        public ApplicationHandler(CommandManagerBase manager)
            : base(manager)
        {
            Target = CommandCode.GetTarget("Application");
        }

        #endregion
    }
}
