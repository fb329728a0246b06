namespace IsCommonData.Model
{
    /// <summary>
    /// An object (image) on a digital note page.
    /// </summary>
    public class DigitalNoteObjectActionInfo
    {
        #region Property

        public string Id { get; set; }

        /// <summary>
        /// 1: an image.
        /// </summary>
        public int Object { get; set; }

        /// <summary>
        /// The image: text, or a WPF bitmap.
        /// </summary>
        public object Target { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Opacity { get; set; }

        public double Angle { get; set; }

        #endregion
    }
}
