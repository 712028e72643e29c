// Stand-in for the application server behind IKSlElegiWCF, which can't be had here: a plain WCF
// service on net.tcp over an SQLite database in memory, created at start from datos.sql. Packets
// and deltas of the data provider are a DataTable's XML with its schema, as byte[].
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KSlElegiBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session, which keeps the session's user and company; the database is
    /// shared by all of them for the life of the process.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKSlElegiWCF
    {
        static SqliteConnection g_conexion;
        string g_usuario;
        string g_empresa;

        #region Servidor

        /// <summary>
        /// Usage: AppServer PORT. Runs until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + args[0] + "/IKSlElegiWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts the service at the address that ServiceWrapper builds; the database is created on
        /// the first call only, so a host opened again keeps the data.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            lock (typeof(ServidorAplicacion))
            {
                if (g_conexion == null)
                {
                    g_conexion = new SqliteConnection("Data Source=:memory:");
                    g_conexion.Open();
                    using (StreamReader sr = new StreamReader(typeof(ServidorAplicacion).Assembly.GetManifestResourceStream("datos.sql")))
                    {
                        Ejecutar(sr.ReadToEnd());
                    }
                }
            }
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKSlElegiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/IKSlElegiWCF");
            host.Open();
            return host;
        }

        static SqliteCommand Comando(string pStSql, IEnumerable<object> pValores)
        {
            SqliteCommand cmd = new SqliteCommand(pStSql, g_conexion);
            foreach (object valor in pValores)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = valor ?? DBNull.Value });
            }
            return cmd;
        }

        static DataTable Leer(string pStSql, IEnumerable<object> pValores)
        {
            DataTable tabla = new DataTable("datos");
            lock (g_conexion)
            {
                using (SqliteCommand cmd = Comando(pStSql, pValores))
                using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                {
                    da.Fill(tabla);
                }
            }
            return tabla;
        }

        static int Ejecutar(string pStSql, params object[] pValores)
        {
            lock (g_conexion)
            {
                using (SqliteCommand cmd = Comando(pStSql, pValores))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A row's values with SQL NULL as null, which WCF can send.
        /// </summary>
        static object[] Valores(DataRow pFila)
        {
            return pFila.ItemArray.Select(v => v is DBNull ? null : v).ToArray();
        }

        static byte[] Paquete(DataTable pTabla)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                pTabla.WriteXml(ms, XmlWriteMode.WriteSchema);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A table or column name quoted for SQL.
        /// </summary>
        static string Identificador(string pStNombre)
        {
            return "\"" + pStNombre.Replace("\"", "\"\"") + "\"";
        }

        static DataColumnCollection Columnas(string pStProvider)
        {
            return Leer("SELECT * FROM " + Identificador(pStProvider) + " LIMIT 0", new object[0]).Columns;
        }

        void Sesion()
        {
            if (g_usuario == null)
            {
                throw new FaultException("No hay sesión: llame a ProgramLogin primero");
            }
        }

        #endregion

        #region IKSlElegiWCF

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable usuario = Leer("SELECT * FROM usuarios WHERE codigo = ? AND clave = ?", pDataIN.Take(2));
            pDataOUT = new object[0];
            if (usuario.Rows.Count == 0)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            g_usuario = (string)usuario.Rows[0]["codigo"];
            pDataOUT = Valores(usuario.Rows[0]);
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            if (Leer("SELECT codigo FROM empresas WHERE codigo = ?", pDataIN.Take(1)).Rows.Count == 0)
            {
                throw new FaultException("La empresa " + pDataIN[0] + " no existe");
            }
            g_empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Leer((string)pDataIN[0], pDataIN.Skip(1)).Rows.Cast<DataRow>().Select(Valores).ToArray<object>();
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecutar("INSERT INTO salidas VALUES (?, ?, ?, ?)", pStCodProg, g_usuario, g_empresa, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => Leer("SELECT path FROM programas WHERE codigo = ?", new[] { p }).Rows.Cast<DataRow>().Select(f => f[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (g_conexion)
            {
                Ejecutar("INSERT INTO rmt (datos) VALUES (?)", string.Join("|", pDataIN));
                return Convert.ToInt32(Leer("SELECT last_insert_rowid()", new object[0]).Rows[0][0]);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        #endregion

        #region Provider

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Leer("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Rows.Cast<DataRow>().Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return string.Join(",", Columnas(ProviderName).Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string sql = CommandText == "" ? "SELECT * FROM " + Identificador(ProviderName) : CommandText;
            object[] valores = CommandText == "" ? new object[0] : Params;
            DataTable filas = Leer("SELECT * FROM (" + sql + ") LIMIT ?", valores.Concat(new object[] { Count < 0 ? -1 : Count }));
            RecsOut = filas.Rows.Count;
            return Paquete(filas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return AS_DataRequest(ProviderName, new[] { Row });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            string marcas = string.Join(", ", Data.Select(d => "?"));
            return Paquete(Leer("SELECT * FROM " + Identificador(ProviderName) + " WHERE " + Identificador(Columnas(ProviderName)[0].ColumnName) + " IN (" + marcas + ")", Data));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataTable delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            string columnas = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => Identificador(c.ColumnName)));
            string marcas = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => "?"));
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Ejecutar("INSERT INTO " + Identificador(ProviderName) + " (" + columnas + ") VALUES (" + marcas + ")", fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Ejecutar(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        #endregion
    }
}
