/*
 * Connects a KSlElegi to the host and port on the command line, logs in with the given user and
 * password, and picks the company. It then prints the server's time, the rows of the SQL query,
 * and the records of the provider read as a whole table. A COMException is printed, and the object
 * is disposed in finally whether the calls succeed or not.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using KSlElegiBD;

namespace Ejemplo
{
    /// <summary>
    /// Does the Delphi client's part through IKSlElegi and Midas.IAppServer.
    /// Usage: Ejemplo HOST PORT USER PASSWORD COMPANY PROVIDER SQL
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KSlElegi servidor = new KSlElegi();
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object usuario;
                string error;
                int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out usuario, out error);
                // Zero means the login worked, and usuario then holds the user's row as object[].
                // Any other value leaves the reason in error.
                Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? string.Join(", ", (object[])usuario) : error));
                servidor.AsignaEmpresa(new object[] { args[4] });
                Console.WriteLine("AsignaEmpresa: " + args[4]);
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor().ToString("s"));
                object filas;
                Console.WriteLine("EjecutarSQL: " + servidor.EjecutarSQL(new object[] { args[6] }, out filas, out error) + " " + error);
                // Each row comes back as an object[] of column values.
                foreach (object[] fila in (object[])filas)
                {
                    Console.WriteLine("  " + string.Join(", ", fila));
                }
                // CommandText is empty in the call below, so the provider's own table is read, and
                // DBNull stands for "no parameters".
                object parametros = DBNull.Value;
                object owner = null;
                int recsOut;
                DataTable registros = new DataTable();
                // A Count of -1 asks for every record. The packet is a byte[] holding a
                // DataTable's XML with its schema, which is why ReadXml can load it with no schema
                // given here.
                registros.ReadXml(new MemoryStream((byte[])servidor.AS_GetRecords(args[5], -1, out recsOut, 0, "", ref parametros, ref owner)));
                Console.WriteLine("AS_GetRecords " + args[5] + ": " + recsOut);
                foreach (DataRow fila in registros.Rows)
                {
                    Console.WriteLine("  " + string.Join(", ", fila.ItemArray));
                }
            }
            catch (COMException ex)
            {
                // Server faults and lost sessions reach this caller as COMException carrying the
                // server's text.
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                servidor.Dispose();
            }
        }
    }
}
