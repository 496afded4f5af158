using System;
using Advanced.Tcp.Lib;

namespace Advanced.Tcp.Subcuenta
{
    public static class SubcuentaHandler
    {
        /// <summary>
        /// Asks the server for the movements of a CUIT's sub-account in a currency between two dates,
        /// sent as yyyyMMdd.
        /// </summary>
        public static TcpResponse SubcuentaRequest(string txId, string cuit, DateTime desde, DateTime hasta, string moneda, string subcuenta, string host, int port)
        {
            return TcpExchange.Send(RequestType.Subcuenta, host, port, txId, cuit, desde.ToString("yyyyMMdd"), hasta.ToString("yyyyMMdd"), moneda, subcuenta);
        }
    }
}
