/*
 * Always-on-top notice showing "Despacho" plus the despacho value in bold, with the result message
 * below it. The caller must set despacho and mensaje before the form loads, because the labels are
 * filled only in the Load handler and ignore later changes to the fields.
 */
using System.Windows.Forms;

namespace Alpha.Advanced.Ratificacion.UI
{
    /// <summary>
    /// Aviso del resultado de la ratificación de un despacho.
    /// </summary>
    public class frmNotificacion : Form
    {
        public string despacho = "";
        public string mensaje = "";

        public frmNotificacion()
        {
            Text = "Ratificación de Operación";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            TopMost = true;
            ClientSize = new System.Drawing.Size(360, 150);
            Label lblDespacho = new Label { Left = 12, Top = 10, Width = 336, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) };
            Label lblMensaje = new Label { Left = 12, Top = 35, Width = 336, Height = 75 };
            Button btnCerrar = new Button { Text = "Cerrar", Left = 273, Top = 117 };
            btnCerrar.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lblDespacho, lblMensaje, btnCerrar });
            Load += (s, e) =>
            {
                lblDespacho.Text = "Despacho " + despacho;
                lblMensaje.Text = mensaje;
            };
        }
    }
}
