/*
 * Declares six delegate types: two take the TcpClient involved, one takes a received string and
 * its sending TcpClient, and three take no arguments.
 */
using System.Net.Sockets;
namespace SocketMgr
{
	public delegate void ClientC(TcpClient Client);
	public delegate void ClientD(TcpClient Client);
	public delegate void ConnectedS();
	public delegate void HostL();
	public delegate void HostR();
	public delegate void ReceivedM(string Message, TcpClient FromClient);
}
