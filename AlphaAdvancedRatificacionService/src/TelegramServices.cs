/*
 * Sends a text message through the Telegram Bot API sendMessage method as soon as an instance is
 * constructed. The constructor calls enviarMensaje, which URL-encodes the text into a GET query
 * and writes the reply body to the console. Any failure goes out of the constructor to the caller.
 */
namespace Alpha.Advanced.Ratificacion.Services
{
    using System;
    using System.Configuration;
    using System.Net;
    using System.IO;
    using System.Web;

    public class TelegramServices
    {
        /// <summary>
        /// Read once from the urltelegram setting, with the public Bot API host as the fallback.
        /// </summary>
        private static readonly string urlTelegram = ConfigurationManager.AppSettings["urltelegram"] ?? "https://api.telegram.org";

        public string mensaje { get; set; }

        public TelegramServices(string mensaje)
        {
            enviarMensaje(mensaje);
        }

        private void enviarMensaje(string mensaje) {

            try
            {
                // Encoding keeps characters such as & and = from splitting the query string.
                // Spaces become '+', which query parsing reads back as spaces.
                string mensajeURL = HttpUtility.UrlEncode(mensaje);

                var request = WebRequest.Create(urlTelegram + "/bot<BOT_TOKEN>/sendMessage?chat_id=<CHAT_ID>&text=" + mensajeURL);
                request.Method = "GET";

                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            Console.WriteLine(sr.ReadToEnd());
                        }
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

    }


}
