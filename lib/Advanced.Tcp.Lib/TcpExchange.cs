using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Advanced.Tcp.Lib
{
    /// <summary>
    /// The lines the server answered, each as received.
    /// </summary>
    public class TcpResponse
    {
        public List<string> RawResponses { get; } = new List<string>();
    }

    public static class TcpExchange
    {
        /// <summary>
        /// Sends one line, the request type in upper case and the fields joined with '|', and reads the
        /// answer lines until the server closes the connection.
        /// </summary>
        public static TcpResponse Send(RequestType Type, string Host, int Port, params string[] Fields)
        {
            using (var Client = new TcpClient(Host, Port))
            using (var Stream = Client.GetStream())
            using (var Reader = new StreamReader(Stream))
            using (var Writer = new StreamWriter(Stream))
            {
                Writer.Write(Type.ToString().ToUpperInvariant() + "|" + string.Join("|", Fields) + "\n");
                Writer.Flush();
                var Response = new TcpResponse();
                string Line;
                while ((Line = Reader.ReadLine()) != null)
                {
                    Response.RawResponses.Add(Line);
                }
                return Response;
            }
        }
    }
}
