/*
 * Lets the user pick a company and an agent type. The caller fills the public Empresas and Agentes
 * lists before the form loads, and the Load handler copies them into two drop-down lists. Aceptar
 * writes the codigo of each chosen item into empresaSeleccionada and agenteSeleccionado, then
 * closes the form. If the form is closed any other way, both result fields keep their empty
 * initial values.
 */
using Alpha.Advanced.Ratificacion.Entidades;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alpha.Advanced.Ratificacion.UI
{
    /// <summary>
    /// Elección de la empresa y del tipo de agente con que se ratifica.
    /// </summary>
    public class frmEmpresa : Form
    {
        /// <summary>
        /// These lists must be set before Load runs, because the combos get a copy of their
        /// contents at that moment and ignore later changes.
        /// </summary>
        public List<empresas> Empresas = new List<empresas>();
        public List<agente> Agentes = new List<agente>();
        public string empresaSeleccionada = "";
        public string agenteSeleccionado = "";

        private ComboBox cmbEmpresa;
        private ComboBox cmbAgente;

        public frmEmpresa()
        {
            Text = "Seleccionar empresa y tipo de agente";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(360, 130);
            Controls.Add(new Label { Text = "Empresa", Left = 12, Top = 15, Width = 90 });
            Controls.Add(new Label { Text = "Tipo de agente", Left = 12, Top = 50, Width = 90 });
            // DropDownList stops free typing, so SelectedItem is either null or one of the objects
            // added in Load. DisplayMember shows each item's nombre, while the item itself keeps
            // its codigo for Aceptar.
            cmbEmpresa = new ComboBox { Left = 110, Top = 12, Width = 235, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "nombre" };
            cmbAgente = new ComboBox { Left = 110, Top = 47, Width = 235, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "nombre" };
            Button btnAceptar = new Button { Text = "Aceptar", Left = 270, Top = 90 };
            btnAceptar.Click += btnAceptar_Click;
            Controls.AddRange(new Control[] { cmbEmpresa, cmbAgente, btnAceptar });
            Load += frmEmpresa_Load;
        }

        private void frmEmpresa_Load(object sender, EventArgs e)
        {
            cmbEmpresa.Items.AddRange(Empresas.ToArray());
            cmbAgente.Items.AddRange(Agentes.ToArray());
            // With no agents the combo stays disabled, and Aceptar then requires only a company.
            cmbAgente.Enabled = Agentes.Count > 0;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            // Example: Empresas has two items and Agentes is empty. Picking a company passes this
            // check, because the agent part applies only when Agentes.Count > 0.
            if (cmbEmpresa.SelectedItem == null || (Agentes.Count > 0 && cmbAgente.SelectedItem == null))
            {
                MessageBox.Show("Seleccione empresa y tipo de agente", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            empresaSeleccionada = ((empresas)cmbEmpresa.SelectedItem).codigo;
            // The cast holds because the combo only contains agente objects from Load. With no
            // agents the result is an empty string.
            agenteSeleccionado = Agentes.Count > 0 ? ((agente)cmbAgente.SelectedItem).codigo : "";
            Close();
        }
    }
}
