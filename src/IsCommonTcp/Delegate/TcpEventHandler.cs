/*
 * Declares a void delegate type whose handlers receive a single TcpEventArgs argument.
 */
using IsCommonTcp.EventArgs;

namespace IsCommonTcp.Delegate
{
    public delegate void TcpEventHandler(TcpEventArgs args);
}
