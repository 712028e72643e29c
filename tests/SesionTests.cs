/*
 * Checks, against the Servidor fixture, what KSlElegi does when Reiniciar closes and reopens the
 * host. The server then forgets every session, but the in-memory database keeps its rows.
 * AS_GetRecords logs in again and repeats the call. EjecutarSQL, AS_ApplyUpdates, Generic,
 * AS_Execute and ProgramLogin fail instead, and the tests read the database afterwards to show the
 * write never ran. Other tests check that server faults arrive as COMException with the server's
 * text, and how odd arguments to Generic and AS_GetRecords are converted.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Midas;
using Xunit;

namespace KSlElegiBD.Tests
{
    /// <summary>
    /// How a lost session is recovered and how each failure reaches the caller.
    /// </summary>
    public class SesionTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// KSlElegi's text when it has logged in again but does not repeat the call. The tests only
        /// require the message to contain it.
        /// </summary>
        const string INACTIVIDAD = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly Servidor g_servidor;

        public SesionTests(Servidor pServidor)
        {
            g_servidor = pServidor;
        }

        /// <summary>
        /// Opens a new logged-in session on every call, so the check does not depend on the session
        /// under test.
        /// </summary>
        object[] Leer(string pStSql)
        {
            object filas;
            string error;
            g_servidor.Conectar().EjecutarSQL(new object[] { pStSql }, out filas, out error);
            return (object[])filas;
        }

        [Fact]
        public void Sesion_perdida_AS_GetRecords_entra_de_nuevo_y_repite()
        {
            KSlElegi elegi = g_servidor.Conectar();
            g_servidor.Reiniciar();
            int recs;
            object parametros = DBNull.Value;
            object owner = null;
            // Count 1 gives one record only if the call was repeated after the new login, so recs
            // equal to 1 is the proof.
            Servidor.Tabla(((IAppServer)elegi).AS_GetRecords("clientes", 1, out recs, 0, "", ref parametros, ref owner));
            Assert.Equal(1, recs);
        }

        /// <summary>
        /// Under Mono the first call on a lost session ends in a TimeoutException.
        /// </summary>
        [Fact]
        public void Tiempo_agotado_en_EjecutarSQL_y_AS_ApplyUpdates_entra_de_nuevo_sin_repetir()
        {
            KSlElegi elegi = g_servidor.Conectar();
            g_servidor.Reiniciar();
            object filas;
            string error;
            // The INSERT is refused rather than sent again.
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => elegi.EjecutarSQL(new object[] { "INSERT INTO rmt (datos) VALUES ('una vez')" }, out filas, out error)).Message);
            // The same object works here without Conectar, which shows it logged in again. The
            // empty result shows the INSERT never reached the database.
            Assert.Equal(0, elegi.EjecutarSQL(new object[] { "SELECT numero FROM rmt WHERE datos = 'una vez'" }, out filas, out error));
            Assert.Empty((object[])filas);

            IAppServer app = elegi;
            g_servidor.Reiniciar();
            int errores;
            object owner = null;
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => app.AS_ApplyUpdates("clientes", Servidor.Delta(11L, "Una vez"), -1, out errores, ref owner)).Message);
            // Neither the delta nor a repeat of it was applied, so row 11 is absent.
            Assert.Equal(0, Servidor.Tabla(app.AS_RowRequest("clientes", 11, 0, ref owner)).Rows.Count);
        }

        [Fact]
        public void Sesion_perdida_Generic_AS_Execute_y_ProgramLogin_no_repiten()
        {
            KSlElegi elegi = g_servidor.Conectar();
            g_servidor.Reiniciar();
            object items;
            // Generic is not repeated either, even though it writes nothing.
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => elegi.Generic(new object[] { "x" }, out items)).Message);

            IAppServer app = g_servidor.Conectar();
            g_servidor.Reiniciar();
            object parametros = "no repetido";
            object owner = null;
            Assert.Contains(INACTIVIDAD, Assert.Throws<COMException>(() => app.AS_Execute("rmt", "INSERT INTO rmt (datos) VALUES (?)", ref parametros, ref owner)).Message);
            // Read through a fresh session, because the scalar parameter's INSERT must not exist.
            Assert.Empty(Leer("SELECT numero FROM rmt WHERE datos = 'no repetido'"));

            elegi = g_servidor.Conectar();
            g_servidor.Reiniciar();
            object usuario;
            string error;
            // After a restart, ProgramLogin reports failure through its result, error and usuario
            // set to 0 rather than by throwing.
            Assert.Equal(1, elegi.ProgramLogin(new object[] { "admin", "admin" }, out usuario, out error));
            Assert.NotEmpty(error);
            Assert.Equal(0, usuario);
        }

        [Fact]
        public void Reingreso_rechazado_lleva_el_motivo_del_servidor_y_no_repite()
        {
            KSlElegi elegi = g_servidor.Conectar("ventas", "ventas1");
            object filas;
            string error;
            // Changes this user's password in the shared database. Reiniciar keeps the data, so
            // KSlElegi's automatic new login with the old credentials is refused.
            elegi.EjecutarSQL(new object[] { "UPDATE usuarios SET clave = 'otra' WHERE codigo = 'ventas'" }, out filas, out error);
            g_servidor.Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => elegi.EjecutarSQL(new object[] { "INSERT INTO rmt (datos) VALUES ('reintento')" }, out filas, out error));
            // The message is exactly the server's rejection text, not INACTIVIDAD.
            Assert.Equal("Usuario o clave incorrectos", ex.Message);
            Assert.Empty(Leer("SELECT numero FROM rmt WHERE datos = 'reintento'"));
        }

        [Fact]
        public void Fallos_del_servidor_llegan_con_su_mensaje()
        {
            KSlElegi elegi = new KSlElegi();
            elegi.Set_Appserver("localhost", g_servidor.g_puerto);
            // No ProgramLogin yet, so the server's own session check throws.
            Assert.Equal("No hay sesión: llame a ProgramLogin primero", Assert.Throws<COMException>(() => elegi.BuscarFechaServidor()).Message);
            object usuario;
            string error;
            // A wrong password comes back as a result of 1 plus the error text, not as an
            // exception.
            Assert.Equal(1, elegi.ProgramLogin(new object[] { "admin", "mala" }, out usuario, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, elegi.ProgramLogin(new object[] { "admin", "admin" }, out usuario, out error));
            Assert.Equal("La empresa 99 no existe", Assert.Throws<COMException>(() => elegi.AsignaEmpresa(new object[] { "99" })).Message);
        }

        [Fact]
        public void Conversiones_de_Generic_y_AS_GetRecords()
        {
            KSlElegi elegi = g_servidor.Conectar();
            object items;
            // DBNull as the items becomes one item, the empty string.
            Assert.Equal(1, elegi.Generic(DBNull.Value, out items));
            Assert.Equal(new object[] { "" }, items);

            int recs;
            object owner = null;
            // A single scalar is accepted as the parameter list. After the call, the test expects
            // parametros to hold "".
            object parametros = 3;
            DataTable fila = Servidor.Tabla(elegi.AS_GetRecords("clientes", -1, out recs, 0, "SELECT nombre FROM clientes WHERE codigo = ?", ref parametros, ref owner));
            Assert.Equal("Marta", fila.Rows[0]["nombre"]);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // A DBNull parameter is bound as the empty string.
            Assert.Equal("", Servidor.Tabla(elegi.AS_GetRecords("clientes", -1, out recs, 0, "SELECT ? AS valor", ref parametros, ref owner)).Rows[0]["valor"]);
        }
    }
}
