using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Midas;
using Xunit;

namespace KSlElegiBD.Tests
{
    /// <summary>
    /// One test a job of KSlElegi, called as the Delphi client calls it, against the stand-in.
    /// </summary>
    public class TrabajosTests : IClassFixture<Servidor>
    {
        readonly Servidor g_servidor;

        public TrabajosTests(Servidor pServidor)
        {
            g_servidor = pServidor;
        }

        [Fact]
        public void ProgramLogin_devuelve_la_fila_del_usuario()
        {
            KSlElegi elegi = new KSlElegi();
            elegi.Set_Appserver("localhost", g_servidor.g_puerto);
            object usuario;
            string error;
            Assert.Equal(0, elegi.ProgramLogin(new object[] { "admin", "admin" }, out usuario, out error));
            // Column 2 of the returned user row holds the name.
            Assert.Equal("Administrador", ((object[])usuario)[2]);
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_leidas()
        {
            object filas;
            string error;
            // The value after the SQL binds the "?", so codigo runs from 2 to 3 and gives two
            // rows.
            Assert.Equal(0, g_servidor.Conectar().EjecutarSQL(new object[] { "SELECT nombre FROM clientes WHERE codigo BETWEEN ? AND 3 ORDER BY codigo", 2 }, out filas, out error));
            Assert.Equal(2, ((object[])filas).Length);
            Assert.Equal("Luis", Servidor.Fila(filas, 0)[0]);
            Assert.Equal("Marta", Servidor.Fila(filas, 1)[0]);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_hora_del_servidor()
        {
            // Allows a minute either way, because both clocks belong to this process.
            Assert.InRange(g_servidor.Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida_con_usuario_y_empresa()
        {
            KSlElegi elegi = g_servidor.Conectar();
            // The company must exist, or this throws. ActualizarSalidas then records the session's
            // user and this company.
            elegi.AsignaEmpresa(new object[] { "02" });
            elegi.ActualizarSalidas("INV");
            object filas;
            string error;
            elegi.EjecutarSQL(new object[] { "SELECT usuario, empresa FROM salidas WHERE programa = ?", "INV" }, out filas, out error);
            Assert.Equal(new object[] { "admin", "02" }, Servidor.Fila(filas, 0));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_el_path_de_cada_programa()
        {
            object paths;
            // An unknown program keeps its place in the result as "", so paths match the input
            // order.
            g_servidor.Conectar().BuscarPathProgramaArreglo(new object[] { "FACT", "NADA" }, "", "A", "admin", out paths);
            Assert.Equal(new object[] { @"C:\Programas\Facturacion.exe", "" }, paths);
        }

        [Fact]
        public void GenerarRMT_guarda_los_items_y_devuelve_su_numero()
        {
            KSlElegi elegi = g_servidor.Conectar();
            // The items are stored joined by "|", so "R1" and 5 become "R1|5". The returned number
            // finds that row again.
            int numero = elegi.GenerarRMT(new object[] { "R1", 5 });
            object filas;
            string error;
            elegi.EjecutarSQL(new object[] { "SELECT datos FROM rmt WHERE numero = ?", numero }, out filas, out error);
            Assert.Equal("R1|5", Servidor.Fila(filas, 0)[0]);
        }

        [Fact]
        public void Generic_devuelve_los_items_recibidos()
        {
            object items;
            Assert.Equal(2, g_servidor.Conectar().Generic(new object[] { "x", 7 }, out items));
            Assert.Equal(new object[] { "x", 7 }, items);
        }

        [Fact]
        public void Lecturas_del_provider()
        {
            IAppServer app = g_servidor.Conectar();
            object owner = null;
            Assert.Contains("clientes", ((string)app.AS_GetProviderNames()).Split(','));
            Assert.Equal("codigo,nombre", app.AS_GetParams("clientes", ref owner));
            int recs;
            object parametros = DBNull.Value;
            // A null CommandText reads the provider's table just as empty text does. Count 2
            // limits it to two records.
            DataTable registros = Servidor.Tabla(app.AS_GetRecords("clientes", 2, out recs, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recs);
            Assert.Equal("Ana", registros.Rows[0]["nombre"]);
            // Looks the row up by the table's first column, codigo.
            Assert.Equal("Luis", Servidor.Tabla(app.AS_RowRequest("clientes", 2, 0, ref owner)).Rows[0]["nombre"]);
            DataTable pedidos = Servidor.Tabla(app.AS_DataRequest("clientes", new object[] { 1, 3 }));
            Assert.Equal(new object[] { "Ana", "Marta" }, pedidos.Rows.Cast<DataRow>().Select(f => f["nombre"]));
        }

        [Fact]
        public void Escrituras_del_provider()
        {
            IAppServer app = g_servidor.Conectar();
            int errores;
            object owner = null;
            // With no errors, the result is DBNull.Value rather than null.
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("clientes", Servidor.Delta(10L, "Nuevo"), -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal("Nuevo", Servidor.Tabla(app.AS_RowRequest("clientes", 10, 0, ref owner)).Rows[0]["nombre"]);
            object parametros = 10;
            // A single scalar is given as the parameter that the DELETE binds.
            app.AS_Execute("clientes", "DELETE FROM clientes WHERE codigo = ?", ref parametros, ref owner);
            Assert.Equal(0, Servidor.Tabla(app.AS_RowRequest("clientes", 10, 0, ref owner)).Rows.Count);
        }

        [Fact]
        public void Dispose_cierra_la_sesion()
        {
            KSlElegi elegi = g_servidor.Conectar();
            elegi.Dispose();
            // Once the object is disposed, its session no longer serves calls.
            Assert.Throws<COMException>(() => elegi.BuscarFechaServidor());
        }
    }
}
