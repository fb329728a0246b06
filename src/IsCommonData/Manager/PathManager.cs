using System.IO;

namespace IsCommonData.Manager
{
    /// <summary>
    /// Where the files of the working folder lie.
    /// </summary>
    public class PathManager
    {
        #region Constructor

        public PathManager(string workingFolder)
        {
            TcpSettingPath = Path.Combine(workingFolder, "TcpSetting.json");
        }

        #endregion

        #region Property

        public string TcpSettingPath { get; private set; }

        #endregion
    }
}
