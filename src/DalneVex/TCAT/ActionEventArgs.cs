namespace DalneVex.TCAT
{
    /// <summary>
    /// An action for the hub: the method named Action of the handlers of Group, called with Data.
    /// </summary>
    public class ActionEventArgs : System.EventArgs
    {
        #region Constructor

        public ActionEventArgs(string group, string action, object owner, object[] data)
        {
            Group = group;
            Action = action;
            Owner = owner;
            Data = data;
        }

        #endregion

        #region Property

        /// <summary>
        /// The handlers' group; null for every handler.
        /// </summary>
        public string Group { get; private set; }

        public string Action { get; private set; }

        public object Owner { get; private set; }

        public object[] Data { get; private set; }

        #endregion
    }
}
