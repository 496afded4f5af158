// Stand-in for the back-end server that Advanced.Tcp queries (10.30.200.71:9010, not reachable here); not
// the real server. It speaks the plain line protocol of DESIGN.md and answers from a data file.
// Usage: mono AdvancedServer.exe [data file, default data.txt beside it] [port, default 9010]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace AdvancedServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var DataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            var Rows = File.ReadAllLines(DataFile).Where(Line => Line != "" && !Line.StartsWith("#")).Select(Line => Line.Split('|')).ToList();
            var Listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 9010);
            Listener.Start();
            Console.WriteLine("Listening on " + Listener.LocalEndpoint);
            while (true)
            {
                using (var Client = Listener.AcceptTcpClient())
                using (var Stream = Client.GetStream())
                using (var Reader = new StreamReader(Stream))
                using (var Writer = new StreamWriter(Stream))
                {
                    var Request = (Reader.ReadLine() ?? "").Split('|');
                    foreach (var Row in Rows.Where(Row => Answers(Row, Request)))
                    {
                        Writer.Write(Request[1] + "|" + string.Join("|", Row.Skip(2)) + "\n");
                    }
                }
            }
        }

        // A row answers a request of its own type for its own key (the code, or the CUIT); a movement must also
        // be dated within desde..hasta (yyyyMMdd compares as text) and be in the currency and sub-account asked for.
        static bool Answers(string[] Row, string[] Request)
        {
            if (Request.Length < 3 || Row[0] != Request[0] || Row[1] != Request[2])
            {
                return false;
            }
            return Row[0] != "SUBCUENTA" || (string.CompareOrdinal(Row[2], Request[3]) >= 0 && string.CompareOrdinal(Row[2], Request[4]) <= 0 && Row[3] == Request[5] && Row[4] == Request[6]);
        }
    }
}
