/*
 * Parameterless callback that SocketClient raises after each successful connect.
 */
namespace WelteRexCommunications
{
    public delegate void OnConnect();
}
