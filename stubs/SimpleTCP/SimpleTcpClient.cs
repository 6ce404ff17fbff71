// Stand-in for the SimpleTCP package (not served by the NuGet registry here): only the members
// that CLCore calls, over a real System.Net.Sockets.TcpClient.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SimpleTCP
{
    public class Message
    {
        public Message(string messageString)
        {
            MessageString = messageString;
        }

        public string MessageString { get; }
    }

    public class SimpleTcpClient : IDisposable
    {
        private TcpClient _client;

        public void Connect(string host, int port)
        {
            // A refused connection throws a SocketException here.
            _client = new TcpClient(host, port);
        }

        // Writes the text and a line end, then returns the first line that comes back, or null
        // when no whole line arrives within the timeout.
        public Message WriteLineAndGetReply(string text, TimeSpan timeout)
        {
            var stream = _client.GetStream();
            var bytes = Encoding.UTF8.GetBytes(text + "\n");
            stream.Write(bytes, 0, bytes.Length);

            _client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
            var line = new MemoryStream();
            try
            {
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b == '\n')
                        return new Message(Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r'));
                    line.WriteByte((byte)b);
                }
            }
            catch (IOException)
            {
                // Timed out waiting for the reply.
            }
            return null;
        }

        public void Disconnect()
        {
            _client?.Close();
        }

        public void Dispose()
        {
            Disconnect();
            _client = null;
        }
    }
}
