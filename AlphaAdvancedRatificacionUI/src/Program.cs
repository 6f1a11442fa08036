/*
 * Validates two command-line arguments, an 11-character CUIT and a 16-character dispatch number,
 * and then runs one ratification. The run gets an API token from stored credentials or a login
 * form, checks service delegation and the AFIP session, and asks the API whether ratification is
 * allowed. It may let the user pick a company and agent before it submits the ratification. Main
 * owns argument validation and turns exceptions into exit codes. RatificarOperacion performs the
 * steps strictly in order, since each API call needs the token from the first step and the CUIT
 * chosen during the session step.
 */
using Alpha.Advanced.Ratificacion.Entidades;
using Alpha.Advanced.Ratificacion.Services;
using System;
using System.Net;
using System.Windows.Forms;

namespace Alpha.Advanced.Ratificacion.UI
{
    static class Program
    {
        /// <summary>
        /// Códigos de resultado de la aplicación
        /// </summary>
        enum ExitCode : int
        {
            Success = 0,
            ErrorParametros = 1,
            ErrorAPI = 2,
            ErrorDesconocido = 10
        }

        /// <summary>
        /// El punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static int Main()
        {
            // Declared outside the try so both catch blocks can put them in log and chat messages;
            // they are still empty if the failure happens before the arguments are read.
            String aCuit = "";
            String aDespacho = "";

            try
            {
                // GetCommandLineArgs puts the executable path at index 0, so the two real
                // arguments are at 1 and 2 and a valid call has Length 3.
                String[] commandLineArgs = Environment.GetCommandLineArgs();
                Console.WriteLine("Sintia Advanced \n www.producto-aduana.example");
                // The toast library starts the process with a "-ToastActivated" argument when its
                // toast is clicked. That launch ends at once with Success and repeats no
                // ratification.
                if (commandLineArgs.Length == 2 && commandLineArgs[1].Contains("-ToastActivated"))
                {
                    return (int)ExitCode.Success;
                }
                if (commandLineArgs.Length != 3)
                {
                    MessageBox.Show("Ratificación de Operación - Argumentos inválidos",
                            "Sintia Advanced", MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    Logger.Error("Parametros invalidos");

                    return (int)ExitCode.ErrorParametros;
                }

                Logger.Info("Datos recibidos: " + commandLineArgs[1] + " - " + commandLineArgs[2]);
                Console.WriteLine("Datos recibidos: " + commandLineArgs[1] + " - " + commandLineArgs[2]);

                // Trimming happens after logging, so the length checks below apply to the trimmed
                // text; for example " 20123456789 " is logged with its spaces but passes as 11
                // characters.
                aCuit = commandLineArgs[1].Trim();
                aDespacho = commandLineArgs[2].Trim();

                // Second guard for the toast flag, for when it arrives together with another
                // argument and so passes the Length == 3 check.
                if (aCuit.Contains("-ToastActivated"))
                {
                    return (int)ExitCode.Success;
                }

                // Only the length is checked, so any 11 characters pass for the CUIT and any 16
                // for the dispatch number.
                if (aCuit.Length != 11) {
                    MessageBox.Show("Ratificación de Operación - CUIT invalido: " + aCuit,
                            "Sintia Advanced", MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    Logger.Error("Ratificación de Operación - CUIT invalido: " + aCuit);

                    return (int)ExitCode.ErrorParametros;
                }
                if (aDespacho.Length != 16)
                {
                    MessageBox.Show("Ratificación de Operación - Nro Despacho invalido: " + aDespacho,
                            "Sintia Advanced", MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    Logger.Error("Ratificación de Operación - Nro Despacho invalido: " + aDespacho);

                    return (int)ExitCode.ErrorParametros;
                }

                RatificarOperacion(aCuit, aDespacho);

                return (int)ExitCode.Success;
            }
            catch (WebException ex)
            {
                // WebException is caught before the general Exception, so an HTTP failure from any
                // API call inside RatificarOperacion yields ErrorAPI rather than ErrorDesconocido.
                MessageBox.Show(ex.Message + "\n\n Error HTTP - Sintia Advanced - Ratificacion",
                "Ratificacion Despacho", MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                Logger.Error("WEB Error CUIT:" + aCuit + " Despacho " + aDespacho + " // " + ex.Message + " ");
                // Only the TelegramServices constructor is called; a WebException from it is
                // swallowed so that the exit code still reflects the first error.
                try
                {
                    new TelegramServices("RatifiWebError CUIT:" + aCuit + " Despacho " + aDespacho + " " + ex.Message);
                }
                catch (WebException)
                {
                    // sin conexión con el chat: el error ya se mostró y quedó en el log
                }

                return (int)ExitCode.ErrorAPI;
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message + "\n\n Error - Sintia Advanced - Ratificacion",
                "Ratificacion Despacho", MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                Logger.Error("Error CUIT:" + aCuit + " Despacho " + aDespacho + " // " + ex1.Message);
                try
                {
                    new TelegramServices("RatifiError CUIT:" + aCuit + " Despacho " + aDespacho + " " + ex1.Message);
                }
                catch (WebException)
                {
                    // sin conexión con el chat: el error ya se mostró y quedó en el log
                }

                return (int)ExitCode.ErrorDesconocido;
            }

        }


        /// <summary>
        /// Returns normally on success and also when the user cancels a login or the delegation
        /// check fails, so those cases still exit with Success. Failures are signalled only by
        /// exceptions, which Main maps to exit codes.
        /// </summary>
        private static void RatificarOperacion(string cuit, string despacho)
        {
            String cuitEmpresa = "";
            String agenteSeleccionado = "";

            ApiService api = new ApiService();
            SettingServices leerSetting = new SettingServices();

            // Missing settings read as "" through readSetting, which sends the run down the
            // interactive login path below.
            string usuarioAdv = leerSetting.readSetting("usuarioadv").Trim();
            string claveAdv = leerSetting.readSetting("claveadv").Trim();
            // A stored password that cannot be decrypted, for example because it is not valid
            // Base64, is treated as absent, so the user gets the login form instead of an error.
            try
            {
                if (claveAdv != "")
                {
                    claveAdv = SecurityServices.UnSet(claveAdv, "CLAVE_PLACEHOLDER", 256);
                }
            }
            catch(Exception)
            {
                claveAdv = "";
            }

            string token = "";
            if ((usuarioAdv != "") && (claveAdv != ""))
            {
                // The token call is skipped when either credential is empty; a result starting
                // with "ERROR: " is treated as a failed login by the check below.
                token = api.ObtenerTokenApiZaltano(usuarioAdv, claveAdv);
            }

            // Any of three conditions forces the interactive login: an error token, an empty user
            // or an empty password.
            if (token.StartsWith("ERROR: ") || (usuarioAdv == "") || (claveAdv == ""))
            {
                Logger.Error("Acceder ADVANCED " + token);
                token = "";

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Shows the login form again until it yields a non-empty token. The stored user
                // name is prefilled on each pass, and answering Yes to the cancel question returns
                // without ratifying.
                do
                {
                    frmLoginADV inicioADV = new frmLoginADV();
                    inicioADV.aToken = "";

                    if (usuarioAdv != "")
                    {
                        inicioADV.usuarioADV = usuarioAdv;
                    }

                    Application.Run(inicioADV);
                    if (inicioADV.aToken == "")
                    {
                        DialogResult dialogResult = MessageBox.Show("No inicio sesión en SINTIA ADVANCED " +
                            "\n\nEste servicio permite realizar la ratificación de operaciones en forma automática." +
                            "\n\nDesea cancelar la operación?", "Ratificar Despacho", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                            MessageBoxOptions.ServiceNotification);
                        if (dialogResult == DialogResult.Yes)
                        {
                            return;
                        }
                    }
                    else
                    {
                        Logger.Info("Se inicio nueva sesion en Sintia Advanced " + usuarioAdv);
                        token = inicioADV.aToken;
                    }
                } while (token== "");
            }

            //verificar kit de maria
            try
            {
                // A false result warns and returns without ratifying. Any exception is shown,
                // logged and sent to chat here, then rethrown, so Main shows, logs and sends it a
                // second time.
                bool tieneKitMaria = api.VerificarDelegacionKitMaria(token, cuit);

                if (!tieneKitMaria)
                {
                    // tenes que tener instalado el KIT MARIA de Sintia Advanced, service delegado para este cuit
                    MessageBox.Show("El CUIT " + cuit + " no delego el servicio KitMaria Registro Windows 10" +
                        "\nNo se puede realizar la Ratificación Automática" +
                        "\n\nPara mas informacion comuniquese con mesa de ayuda (soporte@mesadeayuda.example).", 
                        "Ratificacion Operaciones", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Logger.Error("El CUIT " + cuit + " no delego el servicio KitMaria Registro Windows");
                    return;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al verificar Delegacion de Servicio\n" + ex.Message, "Delegacion de Servicio",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.Error("Error al verificar Delegacion de Servicio CUIT " + cuit + " " + ex.Message);
                new TelegramServices("Error al verificar Delegacion de Servicio CUIT " + cuit + " " + ex.Message);
                throw ex;
            }

            //verificar login del cliente que en principio es el mismo que el despachante (cuit)
            string cuitSesionAfip = cuit;
            string estadoSesionAfip;
            try
            {
                //tenemos alias (nick) del cuit de inicio de sesion (por empresa)
                string usuarioAfip = leerSetting.readSetting(cuit + "_alias");
                if (usuarioAfip != "")
                {
                    cuitSesionAfip = usuarioAfip;
                }

                estadoSesionAfip = api.VerificarSesionAFIP(token, cuitSesionAfip);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al verificar Sesion AFIP\n" + ex.Message, "Verificar Sesion AFIP",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.Error("Error al verificar Sesion AFIP\n" + ex.Message);
                throw ex;
            }

            // Only a status starting with "No session found" opens the AFIP login form; any other
            // status is taken as an existing session.
            if (estadoSesionAfip.StartsWith("No session found"))
            {
                Application.EnableVisualStyles();

                bool puedoRatificar = false;
                // The form may change Cuit, so cuitSesionAfip is re-read after every run. That
                // value is then used for both the permission check and the ratification call.
                do {
                    frmLoginAFIP inicioSesion = new frmLoginAFIP();
                    inicioSesion.aToken = token;
                    inicioSesion.Cuit = cuit;
                    Application.Run(inicioSesion);

                    puedoRatificar = inicioSesion.inicioSesion;
                    cuitSesionAfip = inicioSesion.Cuit;

                    if (!puedoRatificar)
                    {
                        DialogResult dialogResult = MessageBox.Show("No inicio sesión en AFIP " +
                            "\n\nNo puedo hacer ratificación del despacho " + despacho + ", si cancela la operación " +
                            "deberá realizar la ratificación manualmente desde la web de AFIP." +
                            "\n\nDesea cancelar la operación?", "Ratificar Despacho", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                            MessageBoxOptions.ServiceNotification);
                        Logger.Error("No se puede iniciar sesion en AFIP CUIT:" + cuitSesionAfip + " Despacho: "+ despacho);
                        if (dialogResult == DialogResult.Yes)
                        {
                            return;
                        }
                    }
                } while(!puedoRatificar);
            }

            // puedo ratificar?
            string cuitVerificarRatificacion = cuitSesionAfip;
            try
            {
                // The session CUIT and the dispatch CUIT are both sent. A message not starting
                // with "OK" becomes an exception, and the company and agent lists are handed to
                // the form before rc is disposed.
                using (RespCanRatificar rc = api.CanRatificar(token, cuitVerificarRatificacion, cuit))
                {
                    if (rc.mensaje.StartsWith("OK"))
                    {
                        cuitEmpresa = "";
                        agenteSeleccionado = "";
                        // The picker appears only when the company list is non-empty; otherwise
                        // cuitEmpresa and agenteSeleccionado stay "" and are sent that way.
                        // Closing the picker without a choice throws, which reaches Main as
                        // ErrorDesconocido.
                        if (rc.ListaEmpresas.Count > 0)
                        {// el cuit tiene mas de una empresa
                            using (frmEmpresa miEmpresa = new frmEmpresa())
                            {
                                miEmpresa.Empresas = rc.ListaEmpresas;
                                miEmpresa.Agentes = rc.ListaAgentes;
                                Application.Run(miEmpresa);
                                if (miEmpresa.empresaSeleccionada == "")
                                {
                                    MessageBox.Show("No selecciono empresa y tipo de agente, se cancela la ratificacion\n",
                                        "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Logger.Error("No selecciono empresa y tipo de agente, se cancela la ratificacion\n");
                                    throw new Exception("No selecciono empresa y tipo de agente, se cancela la ratificacion");
                                }
                                else
                                {
                                    cuitEmpresa = miEmpresa.empresaSeleccionada;
                                    agenteSeleccionado = miEmpresa.agenteSeleccionado;
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.Error("ERROR canRatificar CUIT sesion afip: " + cuitVerificarRatificacion +
                            "cuit despachante: " + cuit + " " +
                            rc.mensaje);

                        throw new Exception(rc.mensaje + "\n\n [canRatificar]");
                    }

                }
            }
            catch (Exception ex)
            {
                // Also catches the exceptions thrown inside the block above, logging them once
                // more before rethrowing them to Main.
                Logger.Error("Error al verificar acceso a Ratificacion (canRatificar)\n" + ex.Message);
                throw ex;
            }

            // realizar la ratificacion
            string mensaje = api.RatificarOperacion(token, cuitVerificarRatificacion, cuit, despacho, cuitEmpresa, agenteSeleccionado);
            
            // Logged with an "OK" prefix whatever the reply is; the reply itself decides the
            // branch below.
            Logger.Info("OK " + despacho + " - cuit "+ cuit + " - " + mensaje);
            if (mensaje.StartsWith("OK"))
            {
                // extraer un mensaje mas corto
                String aMensaje;
                // The toast gets a shorter text. For "OK Despacho ratificado, el conocimiento X"
                // it is "el conocimiento X". When that phrase is absent it is the whole reply with
                // "OK " removed.
                if (mensaje.IndexOf("el conocimiento") > 0)
                {
                    aMensaje = mensaje.Substring(mensaje.IndexOf("el conocimiento"));
                }
                else
                {
                    aMensaje = mensaje.Replace("OK ","");
                }

                frmNotificacion notificacion = new frmNotificacion();
                // Manual placement puts the form in the bottom-right corner, using the
                // working-area width and height of the screen that contains its initial location.
                notificacion.StartPosition = FormStartPosition.Manual;
                Screen ubicacion = Screen.FromPoint(notificacion.Location);
                notificacion.Location = new System.Drawing.Point(ubicacion.WorkingArea.Width - notificacion.Width, ubicacion.WorkingArea.Height - notificacion.Height);
                notificacion.despacho = despacho;
                // The form shows the full reply minus "OK ", while the toast gets the shortened
                // aMensaje.
                notificacion.mensaje = mensaje.Replace("OK ", "");

                // Application.Run blocks until the notification form is closed, so the toast
                // appears only afterwards.
                Application.Run(notificacion);

                // The toast arguments are constant values, identical on every run; only the two
                // text lines depend on the dispatch.
                new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                    .AddArgument("action", "viewConversation")
                    .AddArgument("conversationId", 9813)
                    .AddText("SIMUP Ratificacion " + despacho)
                    .AddText(aMensaje)
                    .Show();
            }
            else
            {
                // A reply not starting with "OK" is not raised as an error: it is logged as a
                // warning, shown, and the method returns normally, giving exit code Success.
                Logger.Warn("Se envio ratificacion Despacho: " + despacho + " CUIT: " +
                    cuit + " Mensaje Desconocido: " + mensaje);
                MessageBox.Show(mensaje + "\n\nDespacho: " + despacho + " CUIT: " + cuit, "Ratificacion Despachos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Fills frmEmpresa with six sample companies and six sample agents, runs it, and then
        /// shows the chosen company and agent values.
        /// </summary>
        private static void testEmpresa()
        {
            frmEmpresa miEmpresa = new frmEmpresa();
            miEmpresa.Empresas.Add(new empresas("111", "Empresa 1111"));
            miEmpresa.Empresas.Add(new empresas("222", "Empresa 2222"));
            miEmpresa.Empresas.Add(new empresas("333", "Empresa 3333"));
            miEmpresa.Empresas.Add(new empresas("444", "Empresa 4444"));
            miEmpresa.Empresas.Add(new empresas("555", "Empresa 5555"));
            miEmpresa.Empresas.Add(new empresas("666", "Empresa 6666"));

            miEmpresa.Agentes.Add(new agente("1111", "agente 1111"));
            miEmpresa.Agentes.Add(new agente("2222", "agente 2222"));
            miEmpresa.Agentes.Add(new agente("3333", "agente 3333"));
            miEmpresa.Agentes.Add(new agente("4444", "agente 4444"));
            miEmpresa.Agentes.Add(new agente("5555", "agente 5555"));
            miEmpresa.Agentes.Add(new agente("6666", "agente 6666"));


            Application.Run(miEmpresa);
            MessageBox.Show("empresa " + miEmpresa.empresaSeleccionada);
            MessageBox.Show("agente " + miEmpresa.agenteSeleccionado);
        }

    }
}
