/*
 * Tests the TCP client against a loopback listener. Texts sent in order arrive as one stream and
 * are logged under ClientSend, disconnecting ends the stream, and connecting to a closed port
 * fails and logs under ClientException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TORROZO.Framework.Module._00_Communication;
using Xunit;

namespace TORROZO.Framework.Module.Tests
{
    public class SocketModuleTests
    {
        [Fact]
        public async Task Connect_sends_texts_in_order_logs_them_and_disconnects()
        {
            // Port 0 lets the system pick a free port, which is then read back from the local
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new SocketModule("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port) { UseSendLog = true };

            Assert.True(client.Connect());
            using TcpClient peer = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(2));
            client.Send("HELLO");
            client.Send("WORLD");

            NetworkStream stream = peer.GetStream();
            stream.ReadTimeout = 2000;
            var buffer = new byte[10];
            int read = 0, n;
            // TCP may split or join the two sends, so the reads loop until all ten bytes arrive,
            // the stream ends or the two-second timeout throws.
            while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0)
                read += n;
            Assert.Equal("HELLOWORLD", Encoding.UTF8.GetString(buffer, 0, read));
            Assert.Equal(new[] { "HELLO", "WORLD" }, Log.Messages("ClientSend"));

            client.DisConnect();
            // A read that returns 0 means the client closed the connection.
            Assert.Equal(0, stream.Read(buffer, 0, 1));
            listener.Stop();
        }

        [Fact]
        public void Connect_where_nothing_listens_returns_false_and_logs()
        {
            // Starting and then stopping a listener yields a port where nothing listens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var client = new SocketModule("127.0.0.1", port) { UseExceptionLog = true };

            Assert.False(client.Connect());
            Assert.NotEmpty(Log.Messages("ClientException"));
        }
    }
}
