using Microsoft.Win32;

namespace IsCommonData.Manager
{
    /// <summary>
    /// Values kept in the registry.
    /// </summary>
    public static class RegistryManager
    {
        #region Constant

        private const string KeyPath = @"Software\IsCommon";

        #endregion

        #region Method

        /// <summary>
        /// The working folder (HKEY_CURRENT_USER\Software\IsCommon, WorkingFolder); null when absent.
        /// </summary>
        public static string GetWorkingFolder()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue("WorkingFolder") as string;
            }
        }

        #endregion
    }
}
