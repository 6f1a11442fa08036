/*
 * Static wrapper around one log4net logger named after the Logger type, created once in the static
 * constructor. Each method forwards to that logger at Error, Info or Warn level.
 */
namespace Alpha.Advanced.Ratificacion.Services
{
    using System;
    using log4net;
    public static class Logger
    {
        private static ILog Log { get; set; }

        static Logger()
        {
            Log = LogManager.GetLogger(typeof(Logger));

        }

        public static void Error(object msg)
        {
            Log.Error(msg);
        }

        public static void Error(object msg, Exception ex)
        {
            Log.Error(msg, ex);
        }

        /// <summary>
        /// Logs the exception's Message as the text and attaches the exception itself.
        /// </summary>
        public static void Error(Exception ex)
        {
            Log.Error(ex.Message, ex);
        }

        public static void Info(object msg)
        {
            Log.Info(msg);
        }

        public static void Warn(object msg)
        {
            Log.Warn(msg);
        }
    }
}
