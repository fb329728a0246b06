namespace IsCommonData.Setting
{
    /// <summary>
    /// An application that the teacher has the tablets run.
    /// </summary>
    public class ApplicationSetting
    {
        #region Property

        public bool Execute { get; set; }

        public string Path { get; set; }

        public string Path_iOS { get; set; }

        public string Path_Android { get; set; }

        public string CommandLine { get; set; }

        public string CommandLine_iOS { get; set; }

        public string CommandLine_Android { get; set; }

        #endregion
    }
}
