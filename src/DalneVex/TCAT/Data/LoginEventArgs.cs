namespace DalneVex.TCAT.Data
{
    /// <summary>
    /// A student's login or logout, as the root tells it.
    /// </summary>
    public class LoginEventArgs : System.EventArgs
    {
        #region Constructor

        /// <param name="id">The student's SysUserId (-1: unknown).</param>
        /// <param name="errorMessage">The root's error code as text; null on success.</param>
        public LoginEventArgs(long id, string errorMessage)
        {
            Id = id;
            ErrorMessage = errorMessage;
        }

        #endregion

        #region Property

        public long Id { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool HasError => ErrorMessage != null;

        public byte NetworkCode { get; set; }

        public string IPAddress { get; set; }

        public LoginType LoginMode { get; set; }

        public string UserId { get; set; }

        public string StudentName { get; set; }

        public string StudentNumber { get; set; }

        #endregion
    }

    /// <summary>
    /// How a student logged in.
    /// </summary>
    public enum LoginType
    {
        Normal,
        Manual,
    }
}
