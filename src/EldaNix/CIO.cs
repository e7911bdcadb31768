using System.Net.Sockets;
using System.Text;

namespace EldaNix
{
    /// <summary>
    /// The link to a module: a TCP connection that carries one command and its reply at a time.
    /// </summary>
    public class CIO
    {
        public CModule module;
        public int useProtocol;
        public bool isOffline;
        private TcpClient client;

        public void Open(string host, int port)
        {
            this.client = new TcpClient(host, port);
            this.client.ReceiveTimeout = 1000;
        }

        /// <summary>
        /// Sends a command and returns the reply, both without the closing carriage return; null
        /// when offline, not open, the link fails or no reply comes within a second.
        /// </summary>
        public string Exchange(string command)
        {
            if (this.isOffline || this.client == null)
            {
                return null;
            }

            try
            {
                NetworkStream stream = this.client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(command + "\r");
                stream.Write(bytes, 0, bytes.Length);

                StringBuilder reply = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) != '\r')
                {
                    if (b < 0)
                    {
                        return null;
                    }
                    reply.Append((char)b);
                }
                return reply.ToString();
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
