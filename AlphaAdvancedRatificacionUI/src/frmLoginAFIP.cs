/*
 * Opens an AFIP session for a CUIT through ApiService. The caller must set aToken (the API token)
 * and may preset Cuit, which Load puts in the CUIT box. If IniciarSesionAFIP throws, the message
 * is shown and the form stays open. On success, Cuit becomes the CUIT actually used and
 * inicioSesion turns true.
 */
using Alpha.Advanced.Ratificacion.Services;
using System;
using System.Windows.Forms;

namespace Alpha.Advanced.Ratificacion.UI
{
    /// <summary>
    /// Inicio de sesión en AFIP para el CUIT; si se inicia con otro CUIT lo guarda como alias.
    /// </summary>
    public class frmLoginAFIP : Form
    {
        public string aToken = "";
        public string Cuit = "";
        /// <summary>
        /// Stays false unless the form closes after a successful IniciarSesionAFIP.
        /// </summary>
        public bool inicioSesion = false;

        private TextBox txtCuit;
        private TextBox txtClave;

        public frmLoginAFIP()
        {
            Text = "Iniciar sesión en AFIP";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 130);
            Controls.Add(new Label { Text = "CUIT", Left = 12, Top = 15, Width = 80 });
            Controls.Add(new Label { Text = "Clave AFIP", Left = 12, Top = 50, Width = 80 });
            txtCuit = new TextBox { Left = 100, Top = 12, Width = 185 };
            txtClave = new TextBox { Left = 100, Top = 47, Width = 185, UseSystemPasswordChar = true };
            Button btnAceptar = new Button { Text = "Aceptar", Left = 210, Top = 90 };
            btnAceptar.Click += btnAceptar_Click;
            Controls.AddRange(new Control[] { txtCuit, txtClave, btnAceptar });
            AcceptButton = btnAceptar;
            Load += (s, e) => txtCuit.Text = Cuit;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            string cuitSesion = txtCuit.Text.Trim();
            try
            {
                new ApiService().IniciarSesionAFIP(aToken, cuitSesion, txtClave.Text);
                // Example: with Cuit preset to 20123456789 and a login as 30711111118, the setting
                // 20123456789_alias gets 30711111118. If Cuit was empty the key is just _alias,
                // and logging in with the same CUIT writes nothing.
                if (cuitSesion != Cuit)
                {
                    new SettingServices().AddUpdateAppSettings(Cuit + "_alias", cuitSesion);
                }
                // Assigned after the alias write, which needs the old value to build its key.
                Cuit = cuitSesion;
                inicioSesion = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Sesión AFIP", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
