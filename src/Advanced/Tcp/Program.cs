/*
 * Routes a command-line request to one of two TCP queries and logs the response. Main configures
 * logging, then GetTipoConsultaArg turns the first argument into a RequestType, and the switch
 * picks Bultos or Subcuenta. Each handler reads its own arguments from args[1] onward, calls the
 * matching handler class with the "Host" app setting and port 9010, and logs the joined raw
 * responses. Exceptions inside either handler are logged as errors and are not rethrown.
 */
using Alpha.UtilidadesCalnonix.GeneralLIb.Util;
using Advanced.Tcp.Lib;
using Advanced.Tcp.Bultos;
using Advanced.Tcp.Subcuenta;
using System;

namespace Advanced.Tcp
{
    class Program
    {
        static void Main(string[] args)
        {
            // Logging is set up first so that the argument checks below can already write their
            // messages.
            LogUtil.ConfigurarLog("Advanced.Tcp.Bultos");
            // At least two arguments are required: the request type and a transaction id.
            // Subcuenta checks separately for a third.
            if (args.Length < 2)
            {
                LogUtil.Log("Invalid args length.");
                return;
            }
            if (!GetTipoConsultaArg(args, out RequestType Op)) return;
            // Any parsed value other than Bultos or Subcuenta matches no case and ends the program
            // with no action.
            switch (Op)
            {
                case RequestType.Bultos:
                    Bultos(args);
                    break;
                case RequestType.Subcuenta:
                    Subcuenta(args);
                    break;
            }
        }

        static bool GetTipoConsultaArg(string[] args, out RequestType ParsedRequestType)
        {
            var ParameterInstructions = string.Format("The first parameter has to be an int between 1 and {0}",
                Enum.GetValues(typeof(RequestType)).Length);
            LogUtil.Log("Parsing request types. Valid values: " + string.Join(", ", Enum.GetNames(typeof(RequestType))));

            // Set before validation so the out parameter holds None whenever false is returned.
            ParsedRequestType = RequestType.None;
            if (!int.TryParse(args[0], out int Res))
            {
                LogUtil.Log("Didnt find a valid request type in the args. " + ParameterInstructions);
                return false;
            }
            // Accepts 1 up to one less than the number of enum members. With three members, 1 and
            // 2 pass, and 0 or 3 are rejected.
            if (Res < 1 || Res >= Enum.GetValues(typeof(RequestType)).Length)
            {
                LogUtil.Log($"The parsed request type ({Res}) is not a valid value. {ParameterInstructions}");
                return false;
            }
            ParsedRequestType = (RequestType)Res;
            return true;
        }

        static void Bultos(string[] args)
        {
            try
            {
                string TxId = args[1];
                string CodigoGestion = args[2];
                var Response = BultosHandler.BultosRequest(TxId, CodigoGestion, System.Configuration.ConfigurationManager.AppSettings["Host"], 9010);
                LogUtil.Log($"{System.Reflection.MethodBase.GetCurrentMethod().Name} response: {string.Join(", ", Response.RawResponses)}");
            }
            catch (Exception e)
            {
                LogUtil.Log(e, null, Alpha.Utilidades.General.Entidades.WebService.Enums.TipoLogEnum.Error);
            }
        }

        static void Subcuenta(string[] args)
        {
            try
            {
                if (args.Length < 3)
                {
                    LogUtil.Log($"Missing args. Expected 3, got: {args.Length}");
                    return;
                }
                string TxId = args[1];
                string Cuit = args[2];
                if (InvalidCuit(TxId) || InvalidCuit(Cuit)) return;

                // The queried period runs from two months before the current local time up to now.
                var Response = SubcuentaHandler.SubcuentaRequest(TxId, Cuit, DateTime.Now.AddMonths(-2), DateTime.Now, "PES", "000", System.Configuration.ConfigurationManager.AppSettings["Host"], 9010);
                LogUtil.Log($"{System.Reflection.MethodBase.GetCurrentMethod().Name} response: {string.Join(", ", Response.RawResponses)}");
            }
            catch (Exception e)
            {
                LogUtil.Log(e, null, Alpha.Utilidades.General.Entidades.WebService.Enums.TipoLogEnum.Error);
            }
        }

        /// <summary>
        /// Returns true, meaning invalid, and logs the value when it is null, blank or fails
        /// StringUtil.IsValidCuit.
        /// </summary>
        static bool InvalidCuit(string Cuit)
        {
            if (string.IsNullOrWhiteSpace(Cuit) || !StringUtil.IsValidCuit(Cuit))
            {
                LogUtil.Log("Invalid CUIT. Received: " + Cuit);
                return true;
            }
            return false;
        }
    }
}
