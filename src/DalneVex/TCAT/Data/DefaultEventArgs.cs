namespace DalneVex.TCAT.Data
{
    /// <summary>
    /// An answer of the root with a message and a value.
    /// </summary>
    public class DefaultEventArgs : System.EventArgs
    {
        #region Constructor

        public DefaultEventArgs(string message, object tag)
        {
            Message = message;
            Tag = tag;
        }

        #endregion

        #region Property

        public string Message { get; private set; }

        public object Tag { get; private set; }

        #endregion
    }
}
