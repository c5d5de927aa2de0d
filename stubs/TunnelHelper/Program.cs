// Stand-in for the tunnel helper Renmelin_LinqNet.exe that BridgeClient starts. It builds no tunnel:
// it listens on 127.0.0.1 at the port named in its argument text, asks the client for credentials,
// reports the session started once it has them, relays the lines of its own standard input to the
// client, logs what the client sends to stderr (the password hidden), and exits when the client
// closes the link.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Properties;

namespace TunnelHelper
{
    static class Program
    {
        static void Main(string[] args)
        {
            string text = string.Join(" ", args);
            int from = text.IndexOf(StringTable.Get(38058)) + StringTable.Get(38058).Length;
            int port = int.Parse(text.Substring(from, text.IndexOf(StringTable.Get(38444), from) - from));

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();

            TcpClient client = listener.AcceptTcpClient();
            listener.Stop();
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream());
            Send(writer, StringTable.Get(39322));

            Thread relay = new Thread(delegate()
            {
                string input;
                while ((input = Console.In.ReadLine()) != null)
                {
                    Send(writer, input);
                }
            });
            relay.IsBackground = true;
            relay.Start();

            bool hasUser = false;
            bool hasPassword = false;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                bool isPassword = line.StartsWith(StringTable.Get(37578));
                Console.Error.WriteLine("[helper] " + (isPassword ? StringTable.Get(37578) + "(hidden)" : line));
                hasUser |= line.StartsWith(StringTable.Get(37543));
                hasPassword |= isPassword;
                if (hasUser && hasPassword)
                {
                    hasUser = hasPassword = false;
                    Send(writer, StringTable.Get(39301));
                }
            }
        }

        static void Send(StreamWriter writer, string line)
        {
            lock (writer)
            {
                writer.WriteLine(line);
                writer.Flush();
            }
        }
    }
}
