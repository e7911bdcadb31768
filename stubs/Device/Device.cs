// Stand-in for a remote I/O module, which these machines lack: a TCP server on 127.0.0.1 that keeps
// a module's DO, power-on, safe, PWM and wiring state and answers the module commands from it.
// Device.exe <port> <address hex> [wiring word hex]; port 0 takes a free port and prints it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class Device
    {
        public uint doWord;
        public uint powerOnWord;
        public uint safeWord;
        public bool powerOnEnabled;
        public byte pwmGroup0;
        public byte pwmGroup1;
        public uint wiringWord;
        public List<string> commands = new List<string>();
        private string address;
        private TcpListener listener;
        private List<TcpClient> clients = new List<TcpClient>();

        public Device(byte address, uint wiringWord)
        {
            this.address = address.ToString("X2");
            this.wiringWord = wiringWord;
        }

        public static void Main(string[] args)
        {
            uint wiring = args.Length > 2 ? uint.Parse(args[2], NumberStyles.AllowHexSpecifier) : 0;
            Device device = new Device(byte.Parse(args[1], NumberStyles.AllowHexSpecifier), wiring);
            Console.WriteLine(device.Start(int.Parse(args[0])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 and returns the port.
        /// </summary>
        public int Start(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Thread thread = new Thread(this.Accept);
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            this.listener.Stop();
            lock (this)
            {
                foreach (TcpClient client in this.clients)
                {
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = this.listener.AcceptTcpClient();
                    lock (this)
                    {
                        this.clients.Add(client);
                    }
                    Thread thread = new Thread(() => this.Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StringBuilder command = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != '\r')
                    {
                        command.Append((char)b);
                        continue;
                    }
                    byte[] reply = Encoding.ASCII.GetBytes(this.Answer(command.ToString()) + "\r");
                    stream.Write(reply, 0, reply.Length);
                    command.Clear();
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        /// <summary>
        /// The reply to one command, without its carriage return.
        /// </summary>
        public string Answer(string command)
        {
            lock (this)
            {
                this.commands.Add(command);
                string ok = "!" + this.address;
                string refused = "?" + this.address;
                if (command.Length < 4 || command.Substring(1, 2) != this.address)
                {
                    return refused;
                }

                // The command without its address, such as "$6" or "~5P0000000F".
                string body = command[0] + command.Substring(3);
                uint value;
                switch (body)
                {
                    case "$6":
                        return ok + this.doWord.ToString("X8");
                    case "$W":
                        return ok + this.wiringWord.ToString("X8");
                    case "$P":
                        return ok + this.pwmGroup0.ToString("X2") + this.pwmGroup1.ToString("X2");
                    case "~4P":
                        return ok + this.powerOnWord.ToString("X8");
                    case "~4S":
                        return ok + this.safeWord.ToString("X8");
                    case "~4A":
                        return ok + (this.powerOnWord & 0xFFFF).ToString("X4") + (this.safeWord & 0xFFFF).ToString("X4");
                    case "~6":
                        return ok + (this.powerOnEnabled ? "1" : "0");
                    case "~60":
                        this.powerOnEnabled = false;
                        return ok;
                }

                if (Takes(body, "@", 8, out value))
                {
                    this.doWord = value;
                }
                else if (Takes(body, "#1", 4, out value) && (value >> 8) < 32 && (value & 0xFF) <= 1)
                {
                    uint bit = 1u << (int)(value >> 8);
                    this.doWord = (value & 0xFF) == 1 ? this.doWord | bit : this.doWord & ~bit;
                }
                else if (Takes(body, "~5P", 8, out value))
                {
                    this.powerOnWord = value;
                    this.powerOnEnabled = true;
                }
                else if (Takes(body, "~5S", 8, out value))
                {
                    this.safeWord = value;
                }
                else if (Takes(body, "~5A", 8, out value))
                {
                    this.powerOnWord = (this.powerOnWord & 0xFFFF0000) | (value >> 16);
                    this.safeWord = (this.safeWord & 0xFFFF0000) | (value & 0xFFFF);
                }
                else if (Takes(body, "$P", 4, out value) && (value >> 8) <= 7 && (value & 0xFF) <= 7)
                {
                    this.pwmGroup0 = (byte)(value >> 8);
                    this.pwmGroup1 = (byte)value;
                }
                else
                {
                    return refused;
                }
                return ok;
            }
        }

        /// <summary>
        /// True when body is code followed by exactly digits hex digits, which are read into value.
        /// </summary>
        private static bool Takes(string body, string code, int digits, out uint value)
        {
            value = 0;
            return body.Length == code.Length + digits && body.StartsWith(code)
                && uint.TryParse(body.Substring(code.Length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }
    }
}
