// Stand-in for the application server behind IKBpCmpreWCF, not that server. A provider is a table
// of one SQLite database in memory, shared by all sessions; a packet is a string with one line per
// record and its fields separated by '|'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KBpCmpreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBpCmpreServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServicioKBpCmpre : IKBpCmpreWCF
    {
        static readonly SqliteConnection g_base = Abrir();

        private object g_usuario;
        private object g_empresa;

        static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Runs pStSql with pValores bound in order to its '?' placeholders and returns its rows.
        /// </summary>
        static List<object[]> Consultar(string pStSql, params object[] pValores)
        {
            lock (g_base)
            {
                using (var comando = new SqliteCommand(pStSql, g_base))
                {
                    foreach (object valor in pValores ?? new object[0])
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    var filas = new List<object[]>();
                    using (var lector = comando.ExecuteReader())
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    return filas;
                }
            }
        }

        static string Paquete(IEnumerable<object[]> pFilas)
        {
            return string.Join("\n", pFilas.Select(f => string.Join("|", f)));
        }

        /// <summary>
        /// The provider's table name, quoted for SQL; a fault when no table has that name.
        /// </summary>
        static string Tabla(string pStProveedor)
        {
            if (Consultar("SELECT name FROM sqlite_master WHERE type = 'table' AND name = ?", pStProveedor).Count == 0)
                throw new FaultException("Proveedor desconocido: " + pStProveedor);
            return "\"" + pStProveedor + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            var errores = new List<object[]>();
            foreach (string linea in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] campos = linea.Split('|');
                try
                {
                    Consultar("INSERT INTO " + tabla + " VALUES (" + string.Join(", ", campos.Select(c => "?")) + ")", campos);
                }
                catch (SqliteException ex)
                {
                    errores.Add(new object[] { ex.Message });
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : Paquete(errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            List<object[]> filas = string.IsNullOrEmpty(CommandText) ? Consultar("SELECT * FROM " + tabla) : Consultar(CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Consultar("SELECT COUNT(*) FROM " + Tabla(ProviderName))[0][0];
        }

        public object AS_GetProviderNames()
        {
            return Paquete(Consultar("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(new[] { Consultar("PRAGMA table_info(" + Tabla(ProviderName) + ")").Select(c => c[1]).ToArray() });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquete(Consultar("SELECT * FROM " + Tabla(ProviderName)).Where(f => Equals(Convert.ToString(f[0]), Convert.ToString(Row))));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params == null ? null : new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            g_usuario = pDataIN[0];
            pDataOUT = new object[] { g_usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("CREATE TABLE IF NOT EXISTS SALIDAS (CODIGO, USUARIO, FECHA)");
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?)", pStCodProg, g_usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            string carpeta = Path.GetDirectoryName(typeof(ServicioKBpCmpre).Assembly.Location);
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(carpeta, p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
