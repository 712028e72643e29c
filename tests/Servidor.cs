using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSlElegiBD.Tests
{
    /// <summary>
    /// The stand-in application server, opened inside the test process on a free port of localhost.
    /// </summary>
    public class Servidor : IDisposable
    {
        public string g_puerto;
        ServiceHost g_host;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            g_host = ServidorAplicacion.Abrir(int.Parse(g_puerto));
        }

        /// <summary>
        /// Closes the host and opens it again on the same port: every session is lost.
        /// </summary>
        public void Reiniciar()
        {
            g_host.Close();
            g_host = ServidorAplicacion.Abrir(int.Parse(g_puerto));
        }

        public KSlElegi Conectar(string pStUsuario = "admin", string pStClave = "admin")
        {
            KSlElegi elegi = new KSlElegi();
            elegi.Set_Appserver("localhost", g_puerto);
            object usuario;
            string error;
            Assert.Equal(0, elegi.ProgramLogin(new object[] { pStUsuario, pStClave }, out usuario, out error));
            return elegi;
        }

        /// <summary>
        /// Row pIndice of the rows that EjecutarSQL returns.
        /// </summary>
        public static object[] Fila(object pFilas, int pIndice)
        {
            return (object[])((object[])pFilas)[pIndice];
        }

        public static DataTable Tabla(object pPaquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])pPaquete));
            return tabla;
        }

        /// <summary>
        /// A delta of the provider clientes that inserts one row.
        /// </summary>
        public static byte[] Delta(long pCodigo, string pStNombre)
        {
            DataTable delta = new DataTable("clientes");
            delta.Columns.Add("codigo", typeof(long));
            delta.Columns.Add("nombre", typeof(string));
            delta.Rows.Add(pCodigo, pStNombre);
            MemoryStream ms = new MemoryStream();
            delta.WriteXml(ms, XmlWriteMode.WriteSchema);
            return ms.ToArray();
        }

        public void Dispose()
        {
            g_host.Close();
        }
    }
}
