using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MonitorVirdi
{
    public class ClientSkt
    {

        private Socket sck;
        private IPEndPoint endPoint;
        private static byte[] buffer;
        public bool Conectado = false;
        private static byte[] Buffer { get => buffer; set => buffer = value; }

        public ClientSkt(int porta, string ip)
        {
            // IPAddress.Parse runs outside the try, so a malformed ip throws out of the
            // constructor instead of leaving Conectado false, before any socket is created.
            endPoint = new IPEndPoint(IPAddress.Parse(ip), porta);
            sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                sck.Connect(endPoint);
                Conectado = true;
            }
            catch
            {
                sck.Close();
                Console.WriteLine("unable to connect " + ip);
            }
        }
        public void SendMsg(string s)
        {
            try
            {
                // Messages are silently dropped unless the constructor's connect succeeded, and
                // send errors are swallowed.
                if (Conectado)
                {
                    byte[] message = Encoding.ASCII.GetBytes(s);
                    sck.Send(message);
                }
            }
            catch
            {
                return;
            }
        }
        public void recMsg()
        {
            while (true)
            {
                Thread.Sleep(500);
                byte[] rec = new byte[255];
                // Receive blocks until data arrives and returns 0 once the peer closes, which ends
                // the loop.
                int recebidos = sck.Receive(rec, 0, rec.Length, SocketFlags.None);
                if (recebidos == 0) break;
                // Trims the buffer to the bytes actually read; 12 bytes received gives length 12,
                // not 255.
                Array.Resize(ref rec, recebidos);
            }
        }

        public void Disconnect()
        {
            try
            {
                sck.Shutdown(SocketShutdown.Both);
                sck.Close();
            }
            catch
            {
                return;
            }
        }
    }
}
