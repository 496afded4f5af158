using System;
using System.IO;
using Alpha.Utilidades.General.Entidades.WebService.Enums;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Alpha.UtilidadesCalnonix.GeneralLIb.Util
{
    public static class LogUtil
    {
        static ILog Logger;

        /// <summary>
        /// Sends the log to logs/&lt;nombre&gt;.log beside the program, a line per entry with date, level and message.
        /// </summary>
        public static void ConfigurarLog(string nombre)
        {
            var Appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", nombre + ".log"),
                Layout = new PatternLayout("%date %level %message%newline")
            };
            Appender.ActivateOptions();
            BasicConfigurator.Configure(Appender);
            Logger = LogManager.GetLogger(nombre);
        }

        public static void Log(string mensaje)
        {
            Logger.Info(mensaje);
        }

        /// <summary>
        /// Logs the exception, its message and stack, at the level named by tipo.
        /// </summary>
        public static void Log(Exception e, string mensaje, TipoLogEnum tipo)
        {
            var Level = Logger.Logger.Repository.LevelMap[tipo.ToString().ToUpperInvariant()];
            Logger.Logger.Log(typeof(LogUtil), Level, mensaje ?? e.Message, e);
        }
    }
}
