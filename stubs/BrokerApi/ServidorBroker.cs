// Stand-in for the broker's web API (Account, KitMaria and Ratificacion calls of ApiService.cs) and for
// the chat API's sendMessage (TelegramServices.cs), which can't be reached here. Written from those
// callers: every answer is computed from the request, from datos.json beside the program and from the
// tokens and AFIP sessions it keeps in memory.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Alpha.Advanced.Ratificacion.Stubs
{
    public class ServidorBroker
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject datos;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> sesiones = new Dictionary<string, DateTime>();

        public ServidorBroker(string prefijo, string archivoDatos)
        {
            datos = JObject.Parse(File.ReadAllText(archivoDatos));
            listener.Prefixes.Add(prefijo);
        }

        static void Main(string[] args)
        {
            string prefijo = args.Length > 0 ? args[0] : "http://127.0.0.1:18080/";
            new ServidorBroker(prefijo, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json")).Iniciar();
            Console.WriteLine("BrokerApi escuchando en " + prefijo);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        private void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    lock (datos)
                    {
                        Responder(ctx);
                    }
                }
                catch (Exception ex)
                {
                    Escribir(ctx, 500, new JObject { ["message"] = ex.Message });
                }
            }
        }

        private void Responder(HttpListenerContext ctx)
        {
            string ruta = ctx.Request.Url.AbsolutePath;
            // Any path ending in /sendMessage is accepted, and only the text parameter of the
            // query string is read. The reply is ok with a result holding just that text. The
            // Telegram Bot API instead checks the bot token in the path, requires chat_id, also
            // takes parameters from the request body, and returns a full Message object.
            if (ruta.EndsWith("/sendMessage"))
            {
                string raw = ctx.Request.RawUrl;
                string texto = HttpUtility.ParseQueryString(raw.Substring(raw.IndexOf('?') + 1))["text"];
                Console.WriteLine("[chat] " + texto);
                Escribir(ctx, 200, new JObject { ["ok"] = true, ["result"] = new JObject { ["text"] = texto } });
                return;
            }

            JObject cuerpo = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
            if (ruta == "/Account/ValidLogin")
            {
                string usuario = (string)cuerpo["UserName"] ?? "";
                if ((string)datos["usuarios"][usuario] != (string)cuerpo["Password"])
                {
                    Escribir(ctx, 400, new JObject { ["message"] = "Usuario o contraseña incorrectos" });
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = usuario;
                Escribir(ctx, 200, new JObject { ["accessToken"] = token, ["refreshToken"] = Guid.NewGuid().ToString("N") });
                return;
            }

            // Authorization: "Bearer <token>:<usuario>", como lo arma ApiService
            string[] credencial = (ctx.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "").Split(new[] { ':' }, 2);
            if (credencial.Length != 2 || !tokens.TryGetValue(credencial[0], out string titular) || titular != credencial[1])
            {
                Escribir(ctx, 401, new JObject { ["message"] = "Token invalido" });
                return;
            }

            switch (ruta)
            {
                case "/KitMaria/KitDelegado":
                    bool delegado = (bool?)Cuit((string)cuerpo["cuitDespa"])?["kitMaria"] ?? false;
                    Escribir(ctx, 200, Parsed(delegado ? "Delegado" : "No delegado", delegado));
                    break;
                case "/Ratificacion/GetSessionInfo":
                    string cuitSesion = (string)cuerpo["Cuit"];
                    if (!sesiones.ContainsKey(cuitSesion))
                    {
                        Escribir(ctx, 200, Parsed("No session found", null));
                        break;
                    }
                    Escribir(ctx, 200, Parsed("Session Found", new JObject
                    {
                        ["cuit"] = cuitSesion,
                        ["creationDate"] = sesiones[cuitSesion].ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        ["lastRefresh"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    }));
                    break;
                case "/Ratificacion/Login":
                    string cuitLogin = (string)cuerpo["Cuit"];
                    if (sesiones.ContainsKey(cuitLogin))
                    {
                        Escribir(ctx, 200, Parsed("Already have a session for CUIT " + cuitLogin, null));
                    }
                    else if ((string)Cuit(cuitLogin)?["claveAfip"] != (string)cuerpo["Password"])
                    {
                        Escribir(ctx, 200, Parsed("CUIT o clave AFIP incorrectos para " + cuitLogin, null));
                    }
                    else
                    {
                        sesiones[cuitLogin] = DateTime.Now;
                        Escribir(ctx, 200, Parsed("Logged in", new JObject { ["code"] = "0", ["message"] = "Sesion AFIP iniciada para el CUIT " + cuitLogin }));
                    }
                    break;
                case "/Ratificacion/CanRatificarDespacho":
                    string cuitCan = (string)cuerpo["CuitLogin"];
                    bool sesion = sesiones.ContainsKey(cuitCan);
                    JObject agentes = Combo(cuitCan, "agentes");
                    Escribir(ctx, 200, new JObject
                    {
                        ["canRatificarResultado"] = new JObject
                        {
                            ["foundSession"] = sesion,
                            ["wasAbleToRetrieveApp"] = sesion,
                            ["requiresPostComboAgente"] = agentes.Count > 0,
                            ["comboEmpresaValues"] = Combo(cuitCan, "empresas"),
                            ["comboAgenteValues"] = agentes
                        }
                    });
                    break;
                case "/Ratificacion/TryRatificarDespacho":
                    Escribir(ctx, 200, Ratificar(cuerpo));
                    break;
                default:
                    Escribir(ctx, 404, new JObject { ["message"] = "No existe " + ruta });
                    break;
            }
        }

        private JObject Ratificar(JObject p)
        {
            string cuitLogin = (string)p["CuitLogin"];
            JObject empresas = Combo(cuitLogin, "empresas");
            if (!sesiones.ContainsKey(cuitLogin))
            {
                return Resultado(12, "No hay sesion AFIP para el CUIT " + cuitLogin);
            }
            if (empresas.Count > 0 && !empresas.Values().Any(v => (string)v == (string)p["EmpresaCombo"]))
            {
                return Resultado(2, "La empresa " + p["EmpresaCombo"] + " no se ofrece para el CUIT " + cuitLogin);
            }
            string despacho = "" + p["Anio"] + p["Aduana"] + p["TipoDeclaracion"] + p["Secuencia"] + p["DigitoVerificador"];
            return Resultado(0, "Despacho " + despacho + " (año " + p["Anio"] + ", aduana " + p["Aduana"] + ", " + p["TipoDeclaracion"] +
                ") ratificado por el CUIT " + p["CuitDespa"] + ": AFIP registró el conocimiento de la operación " + p["Secuencia"] + "-" + p["DigitoVerificador"]);
        }

        private JToken Cuit(string cuit)
        {
            return cuit == null ? null : datos["cuits"][cuit];
        }

        private JObject Combo(string cuit, string nombre)
        {
            return (JObject)Cuit(cuit)?[nombre] ?? new JObject();
        }

        private static JObject Parsed(string apiMessage, JToken responseObject)
        {
            JObject parsed = new JObject { ["statusCode"] = "200", ["apiMessage"] = apiMessage };
            if (responseObject != null)
            {
                parsed["responseObject"] = responseObject;
            }
            return new JObject { ["parsedResponse"] = parsed };
        }

        private static JObject Resultado(int scrapResult, string mensaje)
        {
            return new JObject { ["resultMessage"] = mensaje, ["scrapResult"] = scrapResult };
        }

        private static void Escribir(HttpListenerContext ctx, int estado, JObject respuesta)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(respuesta.ToString());
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
