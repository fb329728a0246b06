using System.Collections.Generic;

namespace IsCommonData.Model
{
    /// <summary>
    /// What a digital note page sends: its strokes and its objects.
    /// </summary>
    public class DigitalNoteActionInfoList
    {
        #region Property

        public List<string> Infos { get; set; }

        public List<DigitalNoteObjectActionInfo> ObjectInfos { get; set; }

        #endregion
    }
}
