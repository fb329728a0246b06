namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The handlers of the Message commands.
    /// </summary>
    public class MessageHandler : TcpCommandHandler
    {
        #region Constructor

        public MessageHandler(CommandManagerBase manager)
            : base(manager)
        {
            Target = CommandCode.GetTarget("Message");
        }

        #endregion
    }
}
