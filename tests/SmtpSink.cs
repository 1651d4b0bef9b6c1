/*
 * Runs a minimal SMTP server on a loopback port so a test can capture one message. The constructor
 * starts listening and launches Receive on the thread pool. A test reads Port to aim its mail
 * client at the sink, then awaits Mail for the collected text. Receive serves a single connection
 * and answers each command with 250. It gathers the lines between DATA and a lone dot, and stops
 * the listener at QUIT or at the end of the stream.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// An SMTP server on this machine that takes one mail and keeps its text.
    /// </summary>
    public sealed class SmtpSink
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; Port reads the real one back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpSink()
        {
            listener.Start();
            Mail = Task.Run(Receive);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Task<string> Mail { get; }

        private async Task<string> Receive()
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var data = new StringBuilder();
                await writer.WriteLineAsync("220 localhost");
                for (var line = await reader.ReadLineAsync(); line != null && !line.StartsWith("QUIT"); line = await reader.ReadLineAsync())
                {
                    if (line.StartsWith("DATA"))
                    {
                        await writer.WriteLineAsync("354 go on");
                        for (var text = await reader.ReadLineAsync(); text != "."; text = await reader.ReadLineAsync())
                        {
                            data.AppendLine(text);
                        }
                    }
                    await writer.WriteLineAsync("250 ok");
                }
                await writer.WriteLineAsync("221 bye");
                listener.Stop();
                return data.ToString();
            }
        }
    }
}
