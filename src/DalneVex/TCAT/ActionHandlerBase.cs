using System.Collections.Generic;

namespace DalneVex.TCAT
{
    /// <summary>
    /// A handler of the action hub: the hub calls its public methods by the action's name.
    /// </summary>
    public abstract class ActionHandlerBase
    {
        #region Constructor

        protected ActionHandlerBase(string groupName)
        {
            GroupName = groupName;
        }

        #endregion

        #region Property

        /// <summary>
        /// The group that the hub's actions name ("main", "cmd", "net").
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// The objects whose methods the hub looks up: the handler itself.
        /// </summary>
        protected internal virtual IEnumerable<object> Receivers
        {
            get
            {
                yield return this;
            }
        }

        #endregion
    }
}
