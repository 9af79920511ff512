using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpCmpreServer;
using Xunit;

namespace KBpCmpreBD.Tests
{
    /// <summary>
    /// KBpCmpre through its ServiceWrapper channel to the stand-in server, opened here on a free port.
    /// </summary>
    public class KBpCmpreTests : IDisposable
    {
        /// <summary>
        /// Chosen once per test instance and reused by every AbrirServidor, so a client made by
        /// Conectar still points at the restarted host.
        /// </summary>
        readonly string g_direccion;
        ServiceHost g_host;
        readonly KBpCmpre g_servidor;

        public KBpCmpreTests()
        {
            // Port 0 makes the system pick a free loopback port, which is read back and released
            // before the service host binds it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_direccion = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            AbrirServidor();
            g_servidor = Conectar();
        }

        void AbrirServidor()
        {
            g_host = Program.AbrirHost(g_direccion, "KBpCmpreWCF");
        }

        KBpCmpre Conectar()
        {
            var cliente = new KBpCmpre();
            cliente.Set_Appserver(g_direccion, "KBpCmpreWCF");
            return cliente;
        }

        public void Dispose()
        {
            g_host.Abort();
        }

        int Login(string pStUsuario, out object pDataOUT, out string pStError)
        {
            return g_servidor.ProgramLogin(new object[] { pStUsuario, "clave" }, out pDataOUT, out pStError);
        }

        object[] Sql(params object[] pDataIN)
        {
            object datos;
            string error;
            // Every call through this helper must succeed; the result holds one object[] per row,
            // so callers index [row][column].
            Assert.Equal(0, g_servidor.EjecutarSQL(pDataIN, out datos, out error));
            return (object[])datos;
        }

        object Registros(string pStProveedor, int pInCantidad, out int pInRegistros, string pStComando, ref object pParams)
        {
            object dueno = null;
            // Options is 0 and OwnerData null; Count -1 asks for every row, and any other count
            // keeps that many from the start.
            return g_servidor.AS_GetRecords(pStProveedor, pInCantidad, out pInRegistros, 0, pStComando, ref pParams, ref dueno);
        }

        /// <summary>
        /// Closes the server under the open session of each of pClientes.
        /// </summary>
        void CerrarServidor(params KBpCmpre[] pClientes)
        {
            // Each call makes its client reach the host once, so its session exists when the host
            // is aborted.
            foreach (KBpCmpre cliente in pClientes)
                cliente.BuscarFechaServidor();
            g_host.Abort();
        }

        /// <summary>
        /// Gives the channel of g_servidor a wait shorter than an insert into PAGOS takes on the server.
        /// </summary>
        void AcortarEspera()
        {
            // Reads the private channel field named com; if that field is renamed, GetField gives
            // null and this line throws NullReferenceException.
            var canal = (IContextChannel)typeof(KBpCmpre).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_servidor);
            // This acts only on the channel the field holds now, so the timeout test calls it
            // again after the first reconnect.
            canal.OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void ProgramLogin_devuelve_el_usuario_o_el_error_del_servidor()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void Generic_devuelve_la_empresa_asignada_y_los_valores()
        {
            object datos;
            string error;
            Login("ana", out datos, out error);
            g_servidor.AsignaEmpresa(new object[] { "E01" });
            // Generic returns the number of inputs, 2, and puts the session's user and company
            // first: { ana, E01, a, 7 }.
            Assert.Equal(2, g_servidor.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "ana", "E01", "a", 7 }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Assert.InRange(g_servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida_del_usuario()
        {
            object datos;
            string error;
            Login("luis", out datos, out error);
            g_servidor.ActualizarSalidas("PRG01");
            // ActualizarSalidas creates SALIDAS on first use, and the row's USUARIO comes from the
            // login earlier in this session.
            Assert.Equal("luis", ((object[])Sql("SELECT USUARIO FROM SALIDAS WHERE CODIGO = ?", "PRG01")[0])[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            object datos;
            g_servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CARGOS" }, "", "A", "ana", out datos);
            Assert.Collection((object[])datos, p => Assert.EndsWith("NOMINA.exe", (string)p), p => Assert.EndsWith("CARGOS.exe", (string)p));
        }

        [Fact]
        public void GenerarRMT_devuelve_la_respuesta_del_servidor()
        {
            Assert.Equal(3, g_servidor.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_o_el_error()
        {
            // SQLite adds 2 + 3 as an integer, which comes back as the long 5L, and || joins 'a'
            // and 'b' into "ab".
            Assert.Equal(new object[] { 5L, "ab" }, (object[])Sql("SELECT ? + ?, ? || ?", 2, 3, "a", "b")[0]);
            object datos;
            string error;
            Assert.Equal(1, g_servidor.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax", error);
            Assert.Null(datos);
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords()
        {
            Sql("CREATE TABLE CLIENTES (ID, NOMBRE)");
            object dueno = null;
            int errores, registros;
            Assert.Equal(DBNull.Value, g_servidor.AS_ApplyUpdates("CLIENTES", "1|Ana\n2|Luis", 0, out errores, ref dueno));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            Assert.Equal("1|Ana\n2|Luis", Registros("CLIENTES", -1, out registros, "", ref parametros));
            Assert.Equal(2, registros);
            Assert.Equal("1|Ana", Registros("CLIENTES", 1, out registros, "", ref parametros));
            Assert.Equal(1, registros);
        }

        [Fact]
        public void Los_demas_llamados_AS_sobre_un_proveedor()
        {
            Sql("CREATE TABLE CARGOS (ID, NOMBRE)");
            Sql("INSERT INTO CARGOS VALUES ('1', 'Jefe'), ('2', 'Auxiliar')");
            object dueno = null;
            // The check uses Contains, not Equal, because tables made by other tests in the same
            // database are listed too.
            Assert.Contains("CARGOS", ((string)g_servidor.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("ID|NOMBRE", g_servidor.AS_GetParams("CARGOS", ref dueno));
            // The first column is matched as text, so "2" finds the row inserted with '2'.
            Assert.Equal("2|Auxiliar", g_servidor.AS_RowRequest("CARGOS", "2", 0, ref dueno));
            Assert.Equal(2L, g_servidor.AS_DataRequest("CARGOS", DBNull.Value));
            object parametros = "1";
            // The single Params value is bound to the one placeholder, which deletes ID '1' and
            // leaves one row.
            g_servidor.AS_Execute("CARGOS", "DELETE FROM CARGOS WHERE ID = ?", ref parametros, ref dueno);
            int registros;
            parametros = DBNull.Value;
            Assert.Equal("2|Auxiliar", Registros("CARGOS", -1, out registros, "", ref parametros));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            g_servidor.BuscarFechaServidor();
            g_servidor.Dispose();
            Assert.Throws<COMException>(() => g_servidor.BuscarFechaServidor());
        }

        [Fact]
        public void Un_fallo_del_servicio_llega_como_COMException_con_su_texto()
        {
            object parametros = DBNull.Value;
            int registros;
            var ex = Assert.Throws<COMException>(() => Registros("NO_EXISTE", -1, out registros, "", ref parametros));
            Assert.Contains("NO_EXISTE", ex.Message);
        }

        [Fact]
        public void AS_GetRecords_envia_Params_como_arreglo_y_lo_deja_vacio()
        {
            Sql("CREATE TABLE MONEDAS (ID)");
            int registros;
            object parametros = DBNull.Value;
            Assert.Equal("x", Registros("MONEDAS", -1, out registros, "SELECT 'x' || ?", ref parametros));
            Assert.Equal("", parametros);
            parametros = 5;
            Assert.Equal("x5", Registros("MONEDAS", -1, out registros, "SELECT 'x' || ?", ref parametros));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_reconecta_con_el_login_guardado()
        {
            object datos;
            string error;
            Login("ana", out datos, out error);
            Sql("CREATE TABLE ZONAS (ID)");
            CerrarServidor(g_servidor);
            AbrirServidor();
            int registros;
            object parametros = DBNull.Value;
            // ZONAS survives the restart because the database is static; the empty table reads as
            // "", so AS_GetRecords reached the new host without an error.
            Assert.Equal("", Registros("ZONAS", -1, out registros, "", ref parametros));
            CerrarServidor(g_servidor);
            AbrirServidor();
            // After the second restart, EjecutarSQL is expected to fail once with the inactivity
            // message and then work on the next call.
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => Sql("SELECT * FROM ZONAS")).Message);
            Assert.Empty(Sql("SELECT * FROM ZONAS"));
            g_servidor.AsignaEmpresa(new object[] { "E02" });
            g_servidor.Generic(new object[0], out datos);
            Assert.Equal("ana", ((object[])datos)[0]);
        }

        [Fact]
        public void Tras_un_tiempo_agotado_reconecta_sin_repetir_la_escritura()
        {
            object datos, dueno = null;
            string error;
            int errores;
            Login("ana", out datos, out error);
            Sql("CREATE TABLE PAGOS (ID)");
            Sql("CREATE TABLE DEMORAS (N)");
            // The trigger counts to 5,000,000 on each insert into PAGOS, so an insert takes longer
            // than the 200 ms wait set by AcortarEspera.
            Sql("CREATE TRIGGER DEMORA AFTER INSERT ON PAGOS BEGIN INSERT INTO DEMORAS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 5000000) SELECT COUNT(*) FROM c; END");
            AcortarEspera();
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => g_servidor.EjecutarSQL(new object[] { "INSERT INTO PAGOS VALUES (?)", 1 }, out datos, out error)).Message);
            AcortarEspera();
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => g_servidor.AS_ApplyUpdates("PAGOS", "2", 0, out errores, ref dueno)).Message);
            // Each insert still completes on the server after the client times out, one from each
            // call, which makes 2; a repeated write during the reconnect would make more.
            Assert.Equal(2L, ((object[])Sql("SELECT COUNT(*) FROM PAGOS")[0])[0]);
        }

        [Fact]
        public void Sin_login_guardado_la_reconexion_falla_con_el_texto_del_servidor()
        {
            CerrarServidor(g_servidor);
            AbrirServidor();
            object parametros = DBNull.Value;
            int registros;
            var ex = Assert.Throws<COMException>(() => Registros("CLIENTES", -1, out registros, "", ref parametros));
            // This exact text shows that the login check fails, with no saved user, before the
            // provider name is ever looked up.
            Assert.Equal("Usuario o clave vacíos", ex.Message);
        }

        [Fact]
        public void Sin_servidor_ProgramLogin_devuelve_el_error_y_los_demas_el_mensaje_de_inactividad()
        {
            KBpCmpre otro = Conectar(), tercero = Conectar();
            CerrarServidor(g_servidor, otro, tercero);
            object datos;
            string error;
            // With no host, ProgramLogin is expected to return 0 yet fill pStError, while the
            // other calls throw with the inactivity message.
            Assert.Equal(0, Login("ana", out datos, out error));
            Assert.NotEmpty(error);
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => otro.Generic(new object[0], out datos)).Message);
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => tercero.BuscarFechaServidor()).Message);
        }
    }
}
