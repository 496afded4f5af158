using Advanced.Tcp.Lib;

namespace Advanced.Tcp.Bultos
{
    public static class BultosHandler
    {
        /// <summary>
        /// Asks the server for the packages (bultos) of a management code.
        /// </summary>
        public static TcpResponse BultosRequest(string txId, string codigoGestion, string host, int port)
        {
            return TcpExchange.Send(RequestType.Bultos, host, port, txId, codigoGestion);
        }
    }
}
