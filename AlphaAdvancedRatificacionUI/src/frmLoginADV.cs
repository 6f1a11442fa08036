/*
 * Login dialog for the Sintia Advanced API. The caller can preset usuarioADV, which Load puts in
 * the user box. Aceptar asks ApiService for a token using the trimmed user name and the password
 * exactly as typed. A reply starting with "ERROR: " is shown in a message box and the form stays
 * open. Otherwise the user name and the password, passed through SecurityServices.Set, are written
 * to the app settings, and the reply is kept in aToken before the form closes.
 */
using Alpha.Advanced.Ratificacion.Services;
using System;
using System.Windows.Forms;

namespace Alpha.Advanced.Ratificacion.UI
{
    /// <summary>
    /// Inicio de sesión en la API de Sintia Advanced; guarda el usuario y la clave cifrada.
    /// </summary>
    public class frmLoginADV : Form
    {
        /// <summary>
        /// Set only after a successful login. A failed attempt or a plain close leaves the previous
        /// value.
        /// </summary>
        public string aToken = "";
        /// <summary>
        /// Input only: it fills the user box on Load and is not updated with what the user types.
        /// </summary>
        public string usuarioADV = "";

        private TextBox txtUsuario;
        private TextBox txtClave;

        public frmLoginADV()
        {
            Text = "Sintia Advanced - Iniciar sesión";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 130);
            Controls.Add(new Label { Text = "Usuario", Left = 12, Top = 15, Width = 80 });
            Controls.Add(new Label { Text = "Clave", Left = 12, Top = 50, Width = 80 });
            txtUsuario = new TextBox { Left = 100, Top = 12, Width = 185 };
            txtClave = new TextBox { Left = 100, Top = 47, Width = 185, UseSystemPasswordChar = true };
            Button btnAceptar = new Button { Text = "Aceptar", Left = 210, Top = 90 };
            btnAceptar.Click += btnAceptar_Click;
            Controls.AddRange(new Control[] { txtUsuario, txtClave, btnAceptar });
            // Lets Enter in either text box run the same handler as a click.
            AcceptButton = btnAceptar;
            Load += (s, e) => txtUsuario.Text = usuarioADV;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            try
            {
                string respuesta = new ApiService().ObtenerTokenApiZaltano(txtUsuario.Text.Trim(), txtClave.Text);
                // As ApiServiceTests checks, rejected credentials come back as a string starting
                // with "ERROR: ". Network failures are thrown instead and land in the catch below.
                if (respuesta.StartsWith("ERROR: "))
                {
                    MessageBox.Show(respuesta, "Sintia Advanced", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Settings are written only after the token check passes, so a failed login never
                // overwrites the stored user or password.
                SettingServices setting = new SettingServices();
                setting.AddUpdateAppSettings("usuarioadv", txtUsuario.Text.Trim());
                // SecurityServicesTests shows that UnSet with this same key and 256 returns the
                // original text, so whatever reads claveadv must use both values unchanged.
                setting.AddUpdateAppSettings("claveadv", SecurityServices.Set(txtClave.Text, "CLAVE_PLACEHOLDER", 256));
                aToken = respuesta;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Sintia Advanced", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
