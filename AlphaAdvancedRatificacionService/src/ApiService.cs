/*
 * Client for an HTTP JSON API whose base address comes from the urlapi setting. Each public method
 * builds a small parameter object, serializes it, POSTs it through a new WebClient and reads the
 * reply into the response classes declared below, using camel-case contract settings.
 * ObtenerTokenApiZaltano needs no credentials header and returns a token string. Every other
 * method sends the token it receives as a Bearer Authorization header. The only state the calls
 * share is the static base URL, so any caller can use them in any order the server accepts.
 */
using Alpha.Advanced.Ratificacion.Entidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace Alpha.Advanced.Ratificacion.Services
{
    public class ApiService
    {
        /// <summary>
        /// Read once, when the type is first used. A missing key falls back to the default host,
        /// and every endpoint is this value plus a path that starts with a slash.
        /// </summary>
        private static readonly string urlApi = ConfigurationManager.AppSettings["urlapi"] ?? "https://api.broker.example";

        /// <summary>
        /// Returns "accessToken:usuario" on success, "ERROR: " plus the server message on a 4xx
        /// reply, and rethrows on 5xx or when no reply arrives.
        /// </summary>
        public string ObtenerTokenApiZaltano(string usuario, string password)
        {
            paramsLogin paramsLogin = new paramsLogin { UserName = usuario, Password = password, cuitDespachante = "", aduana = "" };
            // Serialization uses no contract resolver, so request property names go out exactly as
            // declared (UserName, cuitDespachante). The camel-case settings below apply only when
            // replies are read.
            var data = JsonConvert.SerializeObject(paramsLogin, Formatting.Indented);
            string url = urlApi + "/Account/ValidLogin";
            var contentType = "application/json";
            var method = "POST";
            // Stays empty when the caught WebException carries a response with a status below 400,
            // because neither branch in the catch assigns it, and the method then returns an empty
            // string.
            string token = "";

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] result;
            JsonSerializerSettings jss = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };


            using (var webClient = new System.Net.WebClient())
            {
                try
                {
                    webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                    result = webClient.UploadData(url, method, dataBytes);
                    string jsonString = Encoding.UTF8.GetString(result);
                    Rtalogin rtaLogin = JsonConvert.DeserializeObject<Rtalogin>(jsonString, jss);
                    // Example: AccessToken "abc" for usuario "u1" gives "abc:u1". Only
                    // WebException is caught, so a null reply object raises a
                    // NullReferenceException that reaches the caller.
                    token = rtaLogin.AccessToken + ":" + usuario;
                }
                catch (System.Net.WebException webEx)
                {
                    // A WebException without an HTTP response, such as a DNS or connection
                    // failure, goes to the caller as it is.
                    var responseException = (webEx.Response as System.Net.HttpWebResponse);
                    if (responseException == null)
                    {
                        throw;
                    }
                    var statusCode = (int)responseException.StatusCode;

                    // The body of a 4xx reply is read as JSON with a Message field. For example, a
                    // 400 whose message is "Invalid" returns "ERROR: Invalid" instead of throwing.
                    if (statusCode >= 400 && statusCode < 500) //para el caso de que el login tire un error, en este caso 400 significa que el usuario y/o constraseņa son incorrectos
                    {
                        using (webEx.Response)
                        using (var reader = new System.IO.StreamReader(webEx.Response.GetResponseStream()))
                        {
                            var msj = reader.ReadToEnd();
                            errorPost errorPost = JsonConvert.DeserializeObject<errorPost>(msj, jss);
                            token = "ERROR: " + errorPost.Message;
                        }
                    }
                    else if (statusCode >= 500) //para errores de servidor
                    {
                        // Any status of 500 or above goes to the caller as the same WebException.
                        throw webEx;
                    }
                }
            }
            return token;
        }

        //verificar vigencia de la sesion AFIP
        //si esta vigente -> mensaje: Session Found inicio 2020-12-01 09:40:09.240 lastrefresh 2020-12-01 09:45:13.977
        //si no esta vigente -> mensaje: Session Not Found
        //si en no existe ninguna sesion -> error NullCookieContainer parsedresponse vacio
        public string VerificarSesionAFIP (string token, string cuit) {
            paramSesionAFIP paramSesionAFIP = new paramSesionAFIP { Cuit = cuit };
            var data = JsonConvert.SerializeObject(paramSesionAFIP, Formatting.Indented);
            string url = urlApi + "/Ratificacion/GetSessionInfo";
            var contentType = "application/json";
            var method = "POST";

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            try
            {
                byte[] result;

                using (var webClient = new System.Net.WebClient())
                {
                    webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                    webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                    result = webClient.UploadData(url, method, dataBytes);
                }
                string jsonString = Encoding.UTF8.GetString(result);

                JsonSerializerSettings jss = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                respSesionAFIP respSesionAfip = JsonConvert.DeserializeObject<respSesionAFIP>(jsonString, jss);
                // When the reply has no session object, only ApiMessage is returned. Otherwise the
                // two dates are appended as the strings the server sent.
                if (respSesionAfip.ParsedResponse.ResponseObject != null)
                {
                    return respSesionAfip.ParsedResponse.ApiMessage + " inicio " + respSesionAfip.ParsedResponse.ResponseObject.CreationDate + " lastrefresh " + respSesionAfip.ParsedResponse.ResponseObject.LastRefresh;
                } else
                {
                    return respSesionAfip.ParsedResponse.ApiMessage;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including network errors and failed deserialization, goes to the
                // caller.
                throw ex;
            }

        }
        //verificar si el cuit tiene deleg. kit maria
        public bool VerificarDelegacionKitMaria (string token, string cuit)
        {
            // W10 is initialized to true, so the body always carries W10: true next to cuitDespa.
            paramDelegacionKitMaria paramDelegacionKitMaria = new paramDelegacionKitMaria { cuitDespa = cuit };
            var data = JsonConvert.SerializeObject(paramDelegacionKitMaria, Formatting.Indented);
            string url = urlApi + "/KitMaria/KitDelegado";
            var contentType = "application/json";
            var method = "POST";

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] result;

            using (var webClient = new System.Net.WebClient())
            {
                webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                result = webClient.UploadData(url, method, dataBytes);
            }
            string jsonString = Encoding.UTF8.GetString(result);

            JsonSerializerSettings jss = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            respDelegacionKitMaria respDelegacionKitMaria = JsonConvert.DeserializeObject<respDelegacionKitMaria>(jsonString, jss);
            // A reply whose ResponseObject is missing deserializes to false, the default for bool.
            // HTTP errors from UploadData are not caught and go to the caller.
            return respDelegacionKitMaria.ParsedResponse.ResponseObject;
        }

        public string IniciarSesionAFIP (string accessToken, string cuit, string password, string token = "")
        {
            // Token defaults to an empty string and is sent in the body. accessToken is used only
            // for the Bearer header.
            ParamLoginAFIP paramLogin = new ParamLoginAFIP { Cuit = cuit, Password = password , Token = token };
            var data = JsonConvert.SerializeObject(paramLogin, Formatting.Indented);
            string url = urlApi + "/Ratificacion/Login";
            var contentType = "application/json";
            var method = "POST";


            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] result;

            using (var webClient = new System.Net.WebClient())
            {
                webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                result = webClient.UploadData(url, method, dataBytes);
            }
            string jsonString = Encoding.UTF8.GetString(result);



            JsonSerializerSettings jss = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            respLoginAFIP respLoginAfip = JsonConvert.DeserializeObject<respLoginAFIP>(jsonString, jss);
            if (respLoginAfip.ParsedResponse.ResponseObject == null)
            {
                // A reply with no result object counts as success only when ApiMessage starts with
                // "Already have a". Any other message becomes an exception whose text has two
                // blank lines before the server message.
                if (respLoginAfip.ParsedResponse.ApiMessage.StartsWith("Already have a")) {
                    return "OK";
                } else
                {
                    throw new Exception("Error al Iniciar Sesion en AFIP" + "\n" + "\n" + respLoginAfip.ParsedResponse.ApiMessage);
                }
            }
            else
            {
                // Returns the server's own Message text, not a fixed "OK".
                return respLoginAfip.ParsedResponse.ResponseObject.Message;
            }
        }

        public RespCanRatificar CanRatificar(string token, string cuitSesionAFIP, string cuit)
        {
            // Only the two CUITs carry values, and the other text fields go as empty strings.
            // EmpresaCombo, TipoAgente and CanalAsignado stay null, and ScrapResult is sent as
            // Unknown.
            paramRatificacion paramCanRat = new paramRatificacion
            {
                CuitLogin = cuitSesionAFIP,
                CuitDespa = cuit,
                PassLogin = "",
                Anio = "",
                Aduana = "",
                TipoDeclaracion = "",
                Secuencia = "",
                DigitoVerificador = "",
                ResultMessage = ""
            };
             
            var data = JsonConvert.SerializeObject(paramCanRat, Formatting.Indented);
            string url = urlApi + "/Ratificacion/CanRatificarDespacho";
            var contentType = "application/json";
            var method = "POST";

            RespCanRatificar cr = new RespCanRatificar();
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] result;

            using (var webClient = new System.Net.WebClient())
            {
                webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                result = webClient.UploadData(url, method, dataBytes);
            }
            string jsonString = Encoding.UTF8.GetString(result);

            JsonSerializerSettings jss = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            // Nothing here checks CanRatificarResultado for null, so a reply without it fails with
            // a NullReferenceException.
            respCanRatificacion respCanRatificacion = JsonConvert.DeserializeObject<respCanRatificacion>(jsonString, jss);

            //recupero los combos
            if (respCanRatificacion.CanRatificarResultado.RequiresPostComboAgente)
            {
                    foreach (var ce in respCanRatificacion.CanRatificarResultado.ComboEmpresaValues)
                    {
                        cr.ListaEmpresas.Add(new empresas(ce.Value, ce.Key));
                    }
                    foreach (var ca in respCanRatificacion.CanRatificarResultado.ComboAgenteValues)
                    {
                        cr.ListaAgentes.Add(new agente(ca.Value, ca.Key));
                    }
                cr.mensaje = "OK";
            }
            else if (respCanRatificacion.CanRatificarResultado.ComboEmpresaValues != null && respCanRatificacion.CanRatificarResultado.ComboEmpresaValues.Count > 0)
            {
                foreach (var ce in respCanRatificacion.CanRatificarResultado.ComboEmpresaValues)
                {
                    cr.ListaEmpresas.Add(new empresas(ce.Value, ce.Key));
                }
                cr.mensaje = "OK";
            }
            else
            {
                // mensaje is "OK" on every branch, and this method never reads the reply's
                // ScrapResult or ResultMessage. An empty result means only that no combo values
                // came back.
                cr.mensaje = "OK";
            }

            return cr;

        }

        public string RatificarOperacion(string token, string cuitSesionAFIP, string cuit, string despacho, string cuitEmpresa, string tipoAgente)
        {
            // despacho must be at least 16 characters long, or Substring throws
            // ArgumentOutOfRangeException, and characters after the sixteenth are ignored.
            // Example: "21001EC01000123A" splits into Anio "21", Aduana "001", TipoDeclaracion
            // "EC01", Secuencia "000123" and DigitoVerificador "A".
            paramRatificacion paramRat = new paramRatificacion
            {
                CuitLogin = cuitSesionAFIP,
                PassLogin = "",
                Anio = despacho.Substring(0, 2),
                Aduana = despacho.Substring(2, 3),
                TipoDeclaracion = despacho.Substring(5, 4),
                Secuencia = despacho.Substring(9, 6),
                DigitoVerificador = despacho.Substring(15, 1),
                CuitDespa = cuit,
                ResultMessage = "",
                EmpresaCombo = cuitEmpresa, 
                TipoAgente = tipoAgente
            };

            var data = JsonConvert.SerializeObject(paramRat, Formatting.Indented);
            string url = urlApi + "/Ratificacion/TryRatificarDespacho";
            var contentType = "application/json";
            var method = "POST";

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] result;

            using (var webClient = new System.Net.WebClient())
            {
                webClient.Headers[System.Net.HttpRequestHeader.ContentType] = contentType;
                webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                result = webClient.UploadData(url, method, dataBytes);
            }
            string jsonString = Encoding.UTF8.GetString(result);

            JsonSerializerSettings jss = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            respRatificacion respRat = JsonConvert.DeserializeObject<respRatificacion>(jsonString, jss);

            // A reply without ScrapResult keeps Unknown and is reported as ERR. For example,
            // ScrapResult 21 with message "m" returns "ERR - m", three line breaks, then " scrap:
            // Captcha".
            if (respRat.ScrapResult == AfipScrapResultType.Success)
            {
                return "OK - " + respRat.ResultMessage;
            } else
            {
                return "ERR - " + respRat.ResultMessage + "\n\n\n scrap: " + respRat.ScrapResult;
            }
        }

    }

    /// <summary>
    /// Body of the ValidLogin request, sent with these exact property names.
    /// </summary>
    public class paramsLogin
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string cuitDespachante { get; set; }
        public string aduana { get; set; }
    }

    /// <summary>
    /// Only AccessToken is used to build the returned token.
    /// </summary>
    public class Rtalogin
    {
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }

    public class errorPost
    {
        public string Message { get; set; }
    }

    public class paramSesionAFIP
    {
        public string Cuit { get; set; }
    }

    /// <summary>
    /// Reply envelope for GetSessionInfo. Of its members, VerificarSesionAFIP reads only
    /// ParsedResponse.
    /// </summary>
    public class respSesionAFIP
    {
        public string WrappedException { get; set; }
        public string ExceptionBodyText { get; set; }
        public string RawApiResponse { get; set; }
        public respSesionAFIPParsed ParsedResponse { get; set; }

    }

    public class respSesionAFIPParsed
    {
        public string StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public ResponseObject ResponseObject { get; set; }
    }

    /// <summary>
    /// The dates are kept as strings, so VerificarSesionAFIP shows them exactly as the server
    /// formatted them.
    /// </summary>
    public class ResponseObject
    {
        public string Id { get; set; }
        public string Cuit { get; set; }
        public string Afip { get; set; }
        public string CreationDate { get; set; }
        public string LastRefresh { get; set; }
        public int RefreshCount { get; set; }
        public string RequestResults { get; set; }
    }

    public class ParamLoginAFIP
    {
        public string Cuit { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }

    public class respLoginAFIP
    {
        public string WrappedException { get; set; }
        public string ExceptionBodyText { get; set; }
        public string RawApiResponse { get; set; }
        public parsedResponseLoginAFIP ParsedResponse { get; set; }
    }

    public class parsedResponseLoginAFIP
    {
        public string StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public parsedResponseLoginAFIPResponseObject ResponseObject { get; set; }
    }

    public class parsedResponseLoginAFIPResponseObject
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string MessageException { get; set; }
    }

    public class paramDelegacionKitMaria
    {
        public string cuitDespa { get; set; }
        /// <summary>
        /// The initializer means every instance serializes W10 as true unless a caller changes it.
        /// </summary>
        public bool W10 { get; set; } = true;
    }

    public class respDelegacionKitMaria
    {
        public string WrappedException { get; set; }
        public string ExceptionBodyText { get; set; }
        public string RawApiResponse { get; set; }
        public respDelegacionKitMariaParsedReponse ParsedResponse { get; set; }
    }

    public class respDelegacionKitMariaParsedReponse
    {
        public string StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public bool ResponseObject { get; set; }
    }

    /// <summary>
    /// Request body shared by CanRatificar and RatificarOperacion. Fields a call does not set go
    /// out as empty strings or null.
    /// </summary>
    public class paramRatificacion
    {
        public string CuitLogin { get; set; }
        public string EmpresaCombo { get; set; }
        public string TipoAgente { get; set; }
        public string PassLogin { get; set; }
        public string Anio { get; set; }
        public string Aduana { get; set; }
        public string TipoDeclaracion { get; set; }
        public string Secuencia { get; set; }
        public string DigitoVerificador { get; set; }
        public string CuitDespa { get; set; }
        public string ResultMessage { get; set; }
        public string CanalAsignado { get; set; }
        /// <summary>
        /// Starts at Unknown, so requests carry that value unless a caller sets another one.
        /// </summary>
        public AfipScrapResultType ScrapResult { get; set; } = AfipScrapResultType.Unknown;
    }

    public class respRatificacion
    {
        public string ResultMessage { get; set; }

        //el enum es de la API
        public AfipScrapResultType ScrapResult { get; set; } = AfipScrapResultType.Unknown;
    }

    public class respCanRatificacion
    {
        public string ResultMessage { get; set; }
        public CanRatificarResult CanRatificarResultado { get; set; }
        public AfipScrapResultType ScrapResult { get; set; } = AfipScrapResultType.Unknown;
    }

    public class CanRatificarResult
    {
        public bool FoundSession { get; set; }
        public bool WasAbleToRetrieveApp { get; set; }
        public bool WasAbleToPostComboEmpresa { get; set; }
        public bool WasAbleToPostComboAgente { get; set; }
        public bool RequiresPostComboAgente { get; set; }
        /// <summary>
        /// True only when both a session was found and the app was retrieved. The combo flags do
        /// not affect it.
        /// </summary>
        public bool WasSuccessful
        {
            get
            {
                if (FoundSession && WasAbleToRetrieveApp)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Each key is passed as the second constructor argument and each value as the first when
        /// CanRatificar builds its lists.
        /// </summary>
        public Dictionary<string, string> ComboEmpresaValues { get; set; }
        public Dictionary<string, string> ComboAgenteValues { get; set; }
        public string Remarks { get; set; }
    }

}
