// Stand-in do SDK dos terminais de acesso (ucsAPI): um link TCP por terminal leva a abertura de porta e as passagens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UCSAPI
{
    /// <summary>
    /// Uma passagem no terminal: crachá (vazio se não houver), template da digital (null se não houver),
    /// sentido e canal do leitor.
    /// </summary>
    public delegate void PassagemTerminal(int terminalId, string cracha, byte[] template, string sentido, int canal);

    /// <summary>
    /// Linhas do link: o terminal envia "PASSAGEM;cracha;template em base64;sentido;canal"; o monitor envia
    /// "ABRIR_PORTA" e, a cada passagem, "RESPOSTA;L ou B;linha1;linha2".
    /// </summary>
    public class UcsAPI
    {
        public const int ERRO_SEM_LINK = 1;

        public int ErrorCode = 0;
        public event PassagemTerminal EventoPassagem;

        private class Link
        {
            public string IP;
            public int Porta;
            public TcpClient Cliente;
            public StreamWriter Escritor;
        }

        private readonly Dictionary<int, Link> links = new Dictionary<int, Link>();

        public void AdicionaTerminal(int terminalId, string ip, int porta)
        {
            Link link = new Link { IP = ip, Porta = porta };
            lock (links) links[terminalId] = link;
            Conecta(terminalId, link);
        }

        private bool Conecta(int terminalId, Link link)
        {
            lock (link)
            {
                if (link.Cliente != null && link.Cliente.Connected) return true;
                try
                {
                    TcpClient cliente = new TcpClient();
                    if (!cliente.ConnectAsync(link.IP, link.Porta).Wait(2000)) return false;
                    link.Cliente = cliente;
                    link.Escritor = new StreamWriter(cliente.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    new Thread(() => Le(terminalId, cliente)) { IsBackground = true }.Start();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        private void Le(int terminalId, TcpClient cliente)
        {
            try
            {
                StreamReader leitor = new StreamReader(cliente.GetStream(), Encoding.UTF8);
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    string[] c = linha.Split(';');
                    if (c.Length >= 5 && c[0] == "PASSAGEM")
                        EventoPassagem?.Invoke(terminalId, c[1].Trim(), c[2].Trim() == "" ? null : Convert.FromBase64String(c[2].Trim()), c[3].Trim(), int.Parse(c[4]));
                }
            }
            catch
            {
            }
            cliente.Close();
        }

        private void Envia(int terminalId, string linha)
        {
            Link link;
            lock (links) links.TryGetValue(terminalId, out link);
            ErrorCode = ERRO_SEM_LINK;
            if (link == null || !Conecta(terminalId, link)) return;
            try
            {
                lock (link) link.Escritor.WriteLine(linha);
                ErrorCode = 0;
            }
            catch
            {
                link.Cliente.Close();
            }
        }

        public void OpenDoorToTerminal(int clientId, int terminalId)
        {
            Envia(terminalId, "ABRIR_PORTA");
        }

        public void RespondePassagem(int terminalId, bool libera, string linha1, string linha2)
        {
            Envia(terminalId, "RESPOSTA;" + (libera ? "L" : "B") + ";" + linha1 + ";" + linha2);
        }
    }
}
