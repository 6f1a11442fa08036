using System;
using System.Collections.Generic;

namespace Alpha.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Empresa que ofrece la API para ratificar: el código (CUIT) y el nombre que se muestra.
    /// </summary>
    public class empresas
    {
        public string codigo { get; set; }
        public string nombre { get; set; }

        public empresas(string codigo, string nombre)
        {
            this.codigo = codigo;
            this.nombre = nombre;
        }
    }

    /// <summary>
    /// Tipo de agente que ofrece la API para ratificar: el código y el nombre que se muestra.
    /// </summary>
    public class agente
    {
        public string codigo { get; set; }
        public string nombre { get; set; }

        public agente(string codigo, string nombre)
        {
            this.codigo = codigo;
            this.nombre = nombre;
        }
    }

    /// <summary>
    /// Respuesta de CanRatificar: el mensaje y las empresas y agentes a elegir.
    /// </summary>
    public class RespCanRatificar : IDisposable
    {
        public string mensaje { get; set; } = "";
        public List<empresas> ListaEmpresas { get; } = new List<empresas>();
        public List<agente> ListaAgentes { get; } = new List<agente>();

        public void Dispose()
        {
            ListaEmpresas.Clear();
            ListaAgentes.Clear();
        }
    }
}
