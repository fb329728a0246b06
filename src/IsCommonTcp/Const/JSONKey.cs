namespace IsCommonTcp.Const
{
    /// <summary>
    /// Key strings are unique only within one kind of JSON. "ix", "t", "o", "g", "lk", "r", "m",
    /// "s", "fn" and "type" each appear under several names, so two keys having equal strings says
    /// nothing about them being interchangeable. Changing a value changes the key written and
    /// looked up for that field, so every reader and writer of that JSON must change together.
    /// </summary>
    public static class JSonKey
    {
        // MARK: - JSON KEY
        /// <summary>
        /// Key of desktop index of JSON
        /// </summary>
        public const string KeyDesktopIndex = "ix";

        /// <summary>
        /// Key of target type of Image JSON
        /// </summary>
        public const string KeyImageTarget = "t";

        /// <summary>
        /// Key of operation type of Image JSON
        /// </summary>
        public const string KeyImageOperation = "o";

        /// <summary>
        /// Key of Image index key of Image JSON
        /// </summary>
        public const string KeyImageIndex = "ix";

        /// <summary>
        /// Key of Image guid key of Image JSON
        /// </summary>
        public const string KeyImageGuid = "g";

        /// <summary>
        /// Key of x position of Image JSON
        /// </summary>
        public const string KeyImageX = "x";

        /// <summary>
        /// Key of y position of Image JSON
        /// </summary>
        public const string KeyImageY = "y";

        /// <summary>
        /// Key of width value of Image JSON
        /// </summary>
        public const string KeyImageWidth = "w";

        /// <summary>
        /// Key of Height value of Image JSON
        /// </summary>
        public const string KeyImageHeight = "h";

        /// <summary>
        /// Key of Opacity value of Image JSON
        /// </summary>
        public const string KeyImageOpacity = "op";

        /// <summary>
        /// Key of Angle value of image JSON
        /// </summary>
        public const string KeyImageAngle = "ag";

        /// <summary>
        /// Key of Lock type of ImageJSON
        /// </summary>
        public const string KeyImageLock = "lk";

        /// <summary>
        /// Comparison JSON reuses "t" and "r". These are the same strings as the image target key
        /// and the digital note target and reception keys.
        /// </summary>
        public const string KeyComparisonTarget = "t";
        public const string KeyComparisonReception = "r";

        /// <summary>
        /// Key of GroupID of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_GROUPID = "gid";

        /// <summary>
        /// Key of GroupLeader of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_GROUP_LEADER = "gl";

        /// <summary>
        /// Key of FirstName of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_FIRSTNAME = "fn";

        /// <summary>
        /// Key of LastName of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_LASTNAME = "ln";

        /// <summary>
        /// Key of DisplayAttendNumber of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_DISPLAY_ATTENDNUMBER = "dan";

        /// <summary>
        /// Key of FolderSetting of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_FOLDERSETTING = "fs";

        /// <summary>
        /// Key of ClassSetting of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_CLASSSETTING = "cs";

        /// <summary>
        /// Key of StudentList of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_CLASSSETTING_STUDENTLIST = "css";

        /// <summary>
        /// Key of TeacherList of Classwork JSON
        /// </summary>
        public const string JSON_KEY_CLASSWORK_CLASSSETTING_TEACHERLIST = "cst";

        /// <summary>
        /// Key of batteryLEvel of Management JSON
        /// </summary>
        public const string JSON_KEY_MANAGEMENT_BATTERY = "b";

        /// <summary>
        /// Ke of wifiRadio of Management JSON
        /// </summary>
        public const string JSON_KEY_MANAGEMENT_RADIO = "r";

        /// <summary>
        /// Key of studentSate of Management JSON
        /// </summary>
        public const string JSON_KEY_MANAGEMENT_STUDENET_STATE = "s";

        /// <summary>
        /// Key of Message of Management JSON
        /// </summary>
        public const string JSON_KEY_MANAGEMENT_MESSAGE = "m";

        /// <summary>
        /// Key of PowerControl of Management JSON
        /// </summary>
        public const string JSON_KEY_MANAGEMENT_POWERCONTROL = "pc";

        /// <summary>
        /// Key of Messge of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_MESSAGE = "m";

        /// <summary>
        /// Key of Type of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_TYPE = "type";

        /// <summary>
        /// Key of Execute of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_EXECUTE = "ex";

        /// <summary>
        /// Key of Execute PATH of Windows of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_PATH_WINDOWS
            = "wp";

        /// <summary>
        /// Key of Execute PATH of IOS of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_PATH_IOS
            = "ip";

        /// <summary>
        /// Key of Execute Path of android of Assist JSON
        /// </summary>
        public const string JSON_KEY_ASSISTED_PATH_ANDROID
            = "ap";

        /// <summary>
        /// Command-line keys per platform, next to the matching path keys above: "wa" with "wp",
        /// "ia" with "ip", "aa" with "ap".
        /// </summary>
        public const string JSON_KEY_ASSISTED_CMDLINE_WINDOWS
            = "wa";
        public const string JSON_KEY_ASSISTED_CMDLINE_IOS
            = "ia";
        public const string JSON_KEY_ASSISTED_CMDLINE_ANDROID
            = "aa";

        /// <summary>
        /// These have the same strings as KeyDesktopIndex and KeyImageOperation. An assisted image
        /// message can therefore share field names with image JSON.
        /// </summary>
        public const string JSON_KEY_ASSISTED_IMAGE_DESKTOP_INDEX = "ix";
        public const string JSON_KEY_ASSISTED_IMAGE_OPERATION = "o";

        public const string JSON_KEY_ASSISTED_SPEEDQUIZ_ID = "id";
        public const string JSON_KEY_ASSISTED_SPEEDQUIZ_FINISHED = "qf";
        public const string JSON_KEY_ASSISTED_SPEEDQUIZ_ANSWER_RIGHTS = "qar";

        /// <summary>
        /// Here "fn" holds a full name, while classwork JSON uses "fn" for the first name. "type"
        /// matches the assisted type key.
        /// </summary>
        public const string JSON_KEY_DIGITALNOTE_TYPE = "type";
        public const string JSON_KEY_DIGITALNOTE_NETCODE = "n";
        public const string JSON_KEY_DIGITALNOTE_SYSUSERID = "s";
        public const string JSON_KEY_DIGITALNOTE_FULLNAME = "fn";
        public const string JSON_KEY_DIGITALNOTE_INDEX = "ix";
        public const string JSON_KEY_DIGITALNOTE_NOTEPAGE = "d";

        /// <summary>
        /// Target, operation, guid and lock use the same strings as the image keys: "t", "o", "g"
        /// and "lk".
        /// </summary>
        public const string JSON_KEY_DIGITALNOTE_RECEPTION = "r";
        public const string JSON_KEY_DIGITALNOTE_TARGET = "t";
        public const string JSON_KEY_DIGITALNOTE_OPERATION = "o";
        public const string JSON_KEY_DIGITALNOTE_GUID = "g";
        public const string JSON_KEY_DIGITALNOTE_LOCK = "lk";

        public const string JSON_KEY_FILEMANAGER_DIGITALNOTE_SAVE = "po";

        public const string JSON_KEY_BSON_IMAGE = "i";
    }
}
