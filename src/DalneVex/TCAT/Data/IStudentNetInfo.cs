namespace DalneVex.TCAT.Data
{
    /// <summary>
    /// A student's network information, as CommandManagerBase's look-ups give it.
    /// </summary>
    public interface IStudentNetInfo
    {
    }
}
