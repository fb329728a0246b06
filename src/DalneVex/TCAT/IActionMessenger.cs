namespace DalneVex.TCAT
{
    /// <summary>
    /// What talks actions to the hub.
    /// </summary>
    public interface IActionMessenger
    {
        void Talk(string group, string action, object owner, object[] data, string caller);
    }
}
