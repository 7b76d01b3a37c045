/*
 * Accepts station connections on one background thread and reads each client on its own background
 * thread. Every event is raised on those threads, not on a UI thread. The clientes list is shared
 * by the accept, read and send paths and is always accessed under its lock. Inicia must be called
 * once before any message can arrive.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SocketMgr
{
    /// <summary>
    /// Servidor TCP das estações. Cada linha (ou bloco recebido sem quebra de linha) é uma mensagem;
    /// as respostas vão a todas as estações conectadas, uma por linha.
    /// </summary>
    public class ServidorSocket
    {
        private TcpListener listener;
        private readonly List<TcpClient> clientes = new List<TcpClient>();

        public event ReceivedM MensagemRecebida;
        public event ClientC ClienteConectado;
        public event ClientD ClienteDesconectado;
        public event HostL Escutando;

        public void Inicia(int porta)
        {
            listener = new TcpListener(IPAddress.Any, porta);
            listener.Start();
            Escutando?.Invoke();
            new Thread(Aceita) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends only when AcceptTcpClient throws, for example when the listener is stopped. After
        /// that no new clients are accepted.
        /// </summary>
        private void Aceita()
        {
            while (true)
            {
                TcpClient cliente;
                try
                {
                    cliente = listener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                lock (clientes) clientes.Add(cliente);
                ClienteConectado?.Invoke(cliente);
                new Thread(() => Le(cliente)) { IsBackground = true }.Start();
            }
        }

        private void Le(TcpClient cliente)
        {
            byte[] buffer = new byte[8192];
            try
            {
                int lidos;
                while ((lidos = cliente.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Each Read is decoded and split on its own. A line split across two reads is
                    // raised as two separate messages. Trim removes the "\r" of CRLF senders, and
                    // blank pieces are skipped.
                    foreach (string msg in Encoding.UTF8.GetString(buffer, 0, lidos).Split('\n'))
                    {
                        if (msg.Trim() != "")
                            MensagemRecebida?.Invoke(msg.Trim(), cliente);
                    }
                }
            }
            catch
            {
            }
            // Reached both on normal close (a read of 0 bytes) and on any read error. The client
            // is removed before closing, so broadcasts stop targeting it.
            lock (clientes) clientes.Remove(cliente);
            cliente.Close();
            ClienteDesconectado?.Invoke(cliente);
        }

        public void SendMessageToAllClients(string msg)
        {
            // Write errors are swallowed. A broken client stays in the list until its reader
            // thread ends. The lock also keeps a broadcast from running while clients connect or
            // disconnect.
            byte[] dados = Encoding.UTF8.GetBytes(msg + "\r\n");
            lock (clientes)
            {
                foreach (TcpClient cliente in clientes)
                {
                    try
                    {
                        cliente.GetStream().Write(dados, 0, dados.Length);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
