/*
 * Tests EasyWebClient's gzip handling against a one-shot HTTP server on loopback. ServeGzip starts
 * the listener, answers a single request on a background task, and returns the URL at once. The
 * test thread's DownloadString call is the request that the task serves.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MagnetSearch.Tests
{
    public class EasyWebClientTests
    {
        // Answers one request on loopback with the given body, declared as gzip.
        static string ServeGzip(byte[] body)
        {
            // Port 0 lets the OS pick a free port, which is read back when the URL is built.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] buffer = new byte[4096];
                    string request = "";
                    // The loop reads until the blank line that ends the headers; the request
                    // content itself is ignored.
                    while (!request.Contains("\r\n\r\n"))
                    {
                        request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    }
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Encoding: gzip\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/search";
        }

        [Fact]
        public void DownloadString_UnzipsAndDecodesThePage()
        {
            // The body is compressed with the client's own helper, so this checks the round trip
            // and the UTF-8 decoding of Chinese text. The event passed in is never set, and
            // Cancelled stays false.
            string url = ServeGzip(EasyWebClient.CompressToGZIPBytes(Encoding.UTF8.GetBytes("<html>磁力</html>")));
            EasyWebClient client = new EasyWebClient(new ManualResetEvent(false), Encoding.UTF8);

            Assert.Equal("<html>磁力</html>", client.DownloadString(url));
            Assert.False(client.Cancelled);
        }

        [Fact]
        public void DownloadString_BodyThatIsNotGzip_GivesNullInsteadOfEndingTheProcess()
        {
            // Plain bytes labelled as gzip must make DownloadString return null.
            string url = ServeGzip(Encoding.ASCII.GetBytes("<html>plain</html>"));
            EasyWebClient client = new EasyWebClient(new ManualResetEvent(false), Encoding.UTF8);

            Assert.Null(client.DownloadString(url));
        }
    }
}
