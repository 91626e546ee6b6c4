/*
 * Parameterless notification that SocketClient raises after each successful connect.
 */
namespace IO
{
    public delegate void OnConnect();
}
