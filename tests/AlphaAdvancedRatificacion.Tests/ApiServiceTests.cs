/*
 * Integration tests that run ApiService and TelegramServices against the ServidorBroker HTTP
 * server. BrokerFixture starts that server once for the BrokerApi collection, loading datos.json
 * from beside the test assembly. Most tests first log in as despachante for a token, then check
 * how ApiService turns the server's replies into strings, booleans, exceptions or a
 * RespCanRatificar. Expected values depend on the users, CUITs, AFIP passwords, companies and
 * agents in datos.json. AFIP sessions stay in the server's memory for the whole run, so a session
 * opened by one test is still open in every later one.
 */
using Alpha.Advanced.Ratificacion.Entidades;
using Alpha.Advanced.Ratificacion.Services;
using Alpha.Advanced.Ratificacion.Stubs;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Xunit;

namespace Alpha.Advanced.Ratificacion.Tests
{
    /// <summary>
    /// Inicia el stand-in del broker y del chat en la dirección que lee ApiService.
    /// </summary>
    public class BrokerFixture
    {
        /// <summary>
        /// HttpListener prefixes must end with a slash, hence the appended "/". Iniciar returns
        /// after starting a background thread, which does not keep the test process alive. If
        /// datos.json is missing or invalid, the constructor throws and every test in the
        /// collection fails.
        /// </summary>
        public BrokerFixture()
        {
            new ServidorBroker(ConfigurationManager.AppSettings["urlapi"] + "/",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json")).Iniciar();
        }
    }

    /// <summary>
    /// ApiServiceTests and ProgramTests both use this collection name, so they share one server and
    /// xUnit runs their tests one at a time. This is why the static urlApi swap below cannot
    /// disturb a concurrent test.
    /// </summary>
    [CollectionDefinition("BrokerApi")]
    public class BrokerCollection : ICollectionFixture<BrokerFixture>
    {
    }

    [Collection("BrokerApi")]
    public class ApiServiceTests
    {
        private readonly ApiService api = new ApiService();

        /// <summary>
        /// The server compares this password with the entry for despachante under usuarios in
        /// datos.json, and issues a new token on each call.
        /// </summary>
        private string Token()
        {
            return api.ObtenerTokenApiZaltano("despachante", "Advanced2024");
        }

        [Fact]
        public void TokenConClaveCorrectaLlevaElUsuarioYConClaveErroneaDaError()
        {
            string token = Token();

            Assert.False(token.StartsWith("ERROR: "));
            // ApiService returns the access token joined to the user name. ServidorBroker later
            // expects that pair after "Bearer " and splits it at the first colon.
            Assert.EndsWith(":despachante", token);
            // The server answers wrong credentials with 400 and a message. ApiService returns this
            // as "ERROR: " plus the message instead of throwing.
            Assert.Equal("ERROR: Usuario o contraseña incorrectos", api.ObtenerTokenApiZaltano("despachante", "otra"));
        }

        [Fact]
        public void TokenSinServidorDaElErrorDeRed()
        {
            // urlApi is a private static field of ApiService. It is pointed at port 1 and restored
            // in finally, so later tests reach the server again even if the assertion fails.
            FieldInfo urlApi = typeof(ApiService).GetField("urlApi", BindingFlags.NonPublic | BindingFlags.Static);
            object url = urlApi.GetValue(null);
            urlApi.SetValue(null, "http://127.0.0.1:1");
            try
            {
                WebException ex = Assert.Throws<WebException>(() => Token());
                // Response is null because no HTTP reply arrived. Such network failures are
                // thrown, unlike the 400 rejection checked in the test above.
                Assert.Null(ex.Response);
            }
            finally
            {
                urlApi.SetValue(null, url);
            }
        }

        [Fact]
        public void DelegacionKitMariaSegunElCuit()
        {
            string token = Token();

            // The server reads kitMaria from the CUIT's entry and treats a missing CUIT or flag as
            // false. So datos.json must flag 20123456789 true and leave 20999999990 without a true
            // flag.
            Assert.True(api.VerificarDelegacionKitMaria(token, "20123456789"));
            Assert.False(api.VerificarDelegacionKitMaria(token, "20999999990"));
        }

        [Fact]
        public void SesionAfipSeAbreSoloConLaClaveCorrecta()
        {
            string token = Token();

            // The steps depend on order. The first check passes only if no earlier test in the run
            // opened a session for this CUIT. The wrong password gets a 200 reply without
            // responseObject, which ApiService turns into an exception. The right password opens
            // the session that the last line finds.
            Assert.StartsWith("No session found", api.VerificarSesionAFIP(token, "20123456789"));
            Exception ex = Assert.Throws<Exception>(() => api.IniciarSesionAFIP(token, "20123456789", "otra"));
            Assert.StartsWith("Error al Iniciar Sesion en AFIP", ex.Message);
            Assert.Contains("20123456789", api.IniciarSesionAFIP(token, "20123456789", "afip1234"));
            Assert.StartsWith("Session Found inicio ", api.VerificarSesionAFIP(token, "20123456789"));
        }

        [Fact]
        public void CanRatificarLlenaEmpresasYAgentesConElCodigoPrimero()
        {
            string token = Token();
            // The result is ignored. If another test already opened this session, the server
            // answers "Already have a session", and CanRatificar only needs the session to exist.
            api.IniciarSesionAFIP(token, "30711111118", "afip5678");

            // Dispose only clears the two lists, so every assertion has to run inside the using
            // block.
            using (RespCanRatificar rc = api.CanRatificar(token, "30711111118", "30711111118"))
            {
                Assert.Equal("OK", rc.mensaje);
                // The expected codes, the company name and their order must match what datos.json
                // lists for 30711111118 under empresas and agentes.
                Assert.Equal(new[] { "30711111118", "30722222229" }, rc.ListaEmpresas.Select(e => e.codigo));
                Assert.Equal("Logística Andina SRL", rc.ListaEmpresas[1].nombre);
                Assert.Equal(new[] { "IMEX", "DESP" }, rc.ListaAgentes.Select(a => a.codigo));
            }
        }

        [Fact]
        public void RatificarOperacionOkConSesionYErrorSinSesion()
        {
            string token = Token();
            api.IniciarSesionAFIP(token, "30711111118", "afip5678");

            // The server joins Anio, Aduana, TipoDeclaracion, Secuencia and DigitoVerificador back
            // together. The reply can only start with the same despacho if ApiService splits it
            // into those parts and they rejoin to the original. 30722222229 must be among the
            // company values offered for 30711111118, or the server answers scrapResult 2.
            string ok = api.RatificarOperacion(token, "30711111118", "30711111118", "21001IC04123456A", "30722222229", "DESP");
            Assert.StartsWith("OK - Despacho 21001IC04123456A", ok);
            Assert.Contains("el conocimiento", ok);

            // 20999999990 never gets an AFIP session, so the server answers scrapResult 12.
            // ApiService reports that as an ERR - line ending in "scrap: OutOfSession".
            string err = api.RatificarOperacion(token, "20999999990", "20999999990", "21001IC04123456A", "", "");
            Assert.StartsWith("ERR - ", err);
            Assert.EndsWith("scrap: OutOfSession", err);
        }

        [Fact]
        public void AlertaDeChatLlegaConSuTexto()
        {
            // Non-ASCII letters and the query-string characters &, =, +, % and # only survive if
            // TelegramServices encodes the text and the server's ParseQueryString decodes it back
            // exactly.
            string texto = "RatifiError CUIT:20123456789 Despacho 21001IC04123456A ñ & = + %20 #";
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            // Console.Out is process-wide, so the "[chat]" line written on the server's listener
            // thread lands here. This depends on TelegramServices getting the reply before finally
            // restores the console.
            Console.SetOut(salida);
            try
            {
                new TelegramServices(texto);
            }
            finally
            {
                Console.SetOut(consola);
            }

            Assert.Contains("[chat] " + texto + Environment.NewLine, salida.ToString());
        }
    }
}
