using System.Collections.Generic;

namespace IsCommonData.Model
{
    /// <summary>
    /// A user authorized by hand (manual login).
    /// </summary>
    public class AuthorizedUser
    {
        #region Property

        public long SysUserId { get; set; }

        public string UserId { get; set; }

        public User User { get; set; }

        public List<AuthorizedEntry> AuthorizedEntries { get; set; }

        #endregion
    }

    /// <summary>
    /// The grade and class that a user is authorized for.
    /// </summary>
    public class AuthorizedEntry
    {
        #region Property

        public int GradeId { get; set; }

        public int ClassId { get; set; }

        #endregion
    }
}
