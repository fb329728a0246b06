namespace IsCommonPrint.Data
{
    /// <summary>
    /// A print order.
    /// </summary>
    public class PrintOrder
    {
    }
}
