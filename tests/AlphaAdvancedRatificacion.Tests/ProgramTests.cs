/*
 * Calls the private static Program.RatificarOperacion on its own STA thread, as WinForms dialogs
 * need. A WinForms timer on that thread checks the open forms every 200 ms. Each tick closes any
 * frmLoginADV it has not seen before. It sets the DialogResult of every other open form to No
 * while fewer than two logins have been seen, and to Yes after that. The test passes if the method
 * returns without an exception after exactly two login dialogs.
 */
using Alpha.Advanced.Ratificacion.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Alpha.Advanced.Ratificacion.Tests
{
    [Collection("BrokerApi")]
    public class ProgramTests
    {
        [Fact]
        public void LoginGuardadoRechazadoVuelveAPedirElLoginHastaQueSeCancela()
        {
            // App.config guarda un login que el stand-in rechaza; se cierra el formulario de login
            // y se responde No la primera vez y Sí la segunda a "Desea cancelar la operación?".
            HashSet<Form> logins = new HashSet<Form>();
            Exception error = null;
            Thread hilo = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (f is frmLoginADV)
                        {
                            if (logins.Add(f))
                            {
                                f.Close();
                            }
                        }
                        else
                        {
                            // Example: after the first login closes, the cancel question gets No
                            // and a second login follows. Once that one is closed, logins.Count is
                            // 2 and the question gets Yes.
                            f.DialogResult = logins.Count < 2 ? DialogResult.No : DialogResult.Yes;
                        }
                    }
                };
                timer.Start();
                try
                {
                    typeof(Program).GetMethod("RatificarOperacion", BindingFlags.NonPublic | BindingFlags.Static)
                        .Invoke(null, new object[] { "20123456789", "21001IC04123456A" });
                }
                catch (TargetInvocationException ex)
                {
                    // Invoke wraps the method's exception in TargetInvocationException. Keeping
                    // InnerException makes Assert.Null report the real error.
                    error = ex.InnerException;
                }
                timer.Stop();
            });
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            // Join has no timeout, so if some dialog is never answered the test hangs instead of
            // failing.
            hilo.Join();

            Assert.Null(error);
            Assert.Equal(2, logins.Count);
        }
    }
}
