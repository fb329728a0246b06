using System.IO;

using Newtonsoft.Json;

using IsCommonData.Manager;
using IsCommonData.Setting;

namespace IsCommonData.Access
{
    /// <summary>
    /// Reads and writes the files of the working folder.
    /// </summary>
    public class LocalAccess
    {
        #region Constructor

        private readonly PathManager m_pathManager;

        public LocalAccess(PathManager pathManager)
        {
            m_pathManager = pathManager;
        }

        #endregion

        #region Method

        /// <summary>
        /// The network settings; null when the file does not exist.
        /// </summary>
        public TcpSetting ReadTcpSetting()
        {
            if (!File.Exists(m_pathManager.TcpSettingPath))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TcpSetting>(File.ReadAllText(m_pathManager.TcpSettingPath));
        }

        public void WriteTcpSetting(TcpSetting setting)
        {
            File.WriteAllText(m_pathManager.TcpSettingPath, JsonConvert.SerializeObject(setting, Formatting.Indented));
        }

        #endregion
    }
}
