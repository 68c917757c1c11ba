using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmHdecoBD.Tests {

    /// <summary>Each job of KNmHdeco, called as the desktop client calls it, against the stand-in server.</summary>
    public class KNmHdecoTests : IClassFixture<Servidor> {

        private readonly Servidor servidor;

        public KNmHdecoTests(Servidor servidor) {
            this.servidor = servidor;
        }

        /// <summary>
        /// Each call opens its own channel and logs in. The server keeps the user per session, so
        /// the session belongs only to this component.
        /// </summary>
        private KNmHdeco Conectado() {
            KNmHdeco componente = new KNmHdeco();
            componente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, componente.ProgramLogin(new object[] { "usuario", "clave" }, out _, out _));
            return componente;
        }

        private static object[] Sql(KNmHdeco componente, params object[] datos) {
            Assert.Equal(0, componente.EjecutarSQL(datos, out object filas, out string error));
            return (object[]) filas;
        }

        [Fact]
        public void ProgramLogin_entra_con_usuario_y_clave_y_rechaza_clave_vacia() {
            KNmHdeco componente = new KNmHdeco();
            componente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, componente.ProgramLogin(new object[] { "usuario", "clave" }, out object datos, out _));
            Assert.Equal(new object[] { "usuario" }, datos);
            Assert.Equal(1, componente.ProgramLogin(new object[] { "usuario", "" }, out _, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void Sin_Set_Appserver_una_llamada_es_error_COM_y_repetirlo_suelta_el_canal_anterior() {
            // Conexiones lists the local endpoints of established TCP connections to the server's
            // port. The one new endpoint after Conectado is this component's channel, and after a
            // second Set_Appserver and login that endpoint must be gone.
            Assert.Throws<COMException>(() => new KNmHdeco().ProgramLogin(new object[] { "usuario", "clave" }, out _, out _));
            IPEndPoint[] Conexiones() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Where(c => c.State == TcpState.Established && c.RemoteEndPoint.Port.ToString() == servidor.Puerto)
                .Select(c => c.LocalEndPoint).ToArray();
            IPEndPoint[] antes = Conexiones();
            KNmHdeco componente = Conectado();
            IPEndPoint anterior = Assert.Single(Conexiones().Except(antes));
            componente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, componente.ProgramLogin(new object[] { "usuario", "clave" }, out _, out _));
            Assert.DoesNotContain(anterior, Conexiones());
            componente.Dispose();
        }

        [Fact]
        public void ProgramLogin_con_servidor_caido_devuelve_0_y_el_texto_del_transporte() {
            KNmHdeco componente = new KNmHdeco();
            // LibrePuerto returns a port that was free a moment ago, so nothing listens on it. The
            // transport failure still returns 0, and only the error text reveals it.
            componente.Set_Appserver("localhost", Servidor.LibrePuerto());
            Assert.Equal(0, componente.ProgramLogin(new object[] { "usuario", "clave" }, out _, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Un_fallo_del_servidor_llega_como_error_COM_con_su_texto() {
            KNmHdeco componente = new KNmHdeco();
            componente.Set_Appserver("localhost", servidor.Puerto);
            // Generic runs without a login here, so the server's session check throws a
            // FaultException, and its message arrives inside a COMException.
            COMException e = Assert.Throws<COMException>(() => componente.Generic(new object[] { 1 }, out _));
            Assert.Contains("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void EjecutarSQL_devuelve_filas_y_el_error_de_una_sentencia_mala() {
            KNmHdeco componente = Conectado();
            Sql(componente, "create table PRUEBA_SQL (ID, NOMBRE)");
            Sql(componente, "insert into PRUEBA_SQL values (@p1, @p2)", 1, "uno");
            Sql(componente, "insert into PRUEBA_SQL values (@p1, @p2)", 2, "dos");
            object[] filas = Sql(componente, "select * from PRUEBA_SQL order by ID");
            // SQLite returns integer columns as Int64, which is why the expected values are 1L and
            // 2L.
            Assert.Equal(new object[] { 1L, "uno" }, filas[0]);
            Assert.Equal(new object[] { 2L, "dos" }, filas[1]);
            // A statement SQLite cannot parse returns 1, with the SqliteException message in
            // error, instead of throwing.
            Assert.Equal(1, componente.EjecutarSQL(new object[] { "selec mal" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Generic_devuelve_lo_enviado_y_DBNull_va_como_cadena_vacia() {
            KNmHdeco componente = Conectado();
            Assert.Equal(2, componente.Generic(new object[] { "a", 5 }, out object datos));
            Assert.Equal(new object[] { "a", 5 }, datos);
            // DBNull.Value arrives at the server as a one-element array holding an empty string,
            // so the echoed count is 1.
            Assert.Equal(1, componente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_hora_del_servidor() {
            // Server and test run on the same machine, so the server's clock only needs to fall
            // within a minute of the test's clock.
            Assert.InRange(Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_guarda_programa_usuario_y_empresa() {
            KNmHdeco componente = Conectado();
            componente.AsignaEmpresa(new object[] { "EMP1" });
            componente.ActualizarSalidas("PROG_SALIDA");
            // The server fills USUARIO from the session's login and EMPRESA from AsignaEmpresa, so
            // only the program code is sent here.
            object[] filas = Sql(componente, "select USUARIO, EMPRESA from SALIDAS where COD_PROG = @p1", "PROG_SALIDA");
            Assert.Equal(new object[] { "usuario", "EMP1" }, Assert.Single(filas));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_las_rutas_en_orden() {
            KNmHdeco componente = Conectado();
            Sql(componente, "insert into PROGRAMAS values (@p1, @p2)", "P1", "/ruta/uno");
            Sql(componente, "insert into PROGRAMAS values (@p1, @p2)", "P2", "/ruta/dos");
            // The results follow the order of the input codes, and an unknown code such as NADA
            // gives an empty string in its slot.
            componente.BuscarPathProgramaArreglo(new object[] { "P2", "NADA", "P1" }, "", "", "", out object rutas);
            Assert.Equal(new object[] { "/ruta/dos", "", "/ruta/uno" }, rutas);
        }

        [Fact]
        public void GenerarRMT_cuenta_los_elementos() {
            Assert.Equal(3, Conectado().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Lecturas_del_proveedor() {
            KNmHdeco componente = Conectado();
            Sql(componente, "create table PRUEBA_LEER (ID, NOMBRE)");
            Sql(componente, "insert into PRUEBA_LEER values (1, 'uno'), (2, 'dos')");
            object owner = null;
            Assert.Contains("PRUEBA_LEER", (object[]) componente.AS_GetProviderNames());
            Assert.Equal(new object[] { "ID", "NOMBRE" }, componente.AS_GetParams("PRUEBA_LEER", ref owner));

            // A Count of -1 means no row limit on the server. A DBNull Params comes back from the
            // call as an empty string.
            object parametros = DBNull.Value;
            object[] filas = (object[]) componente.AS_GetRecords("PRUEBA_LEER", -1, out int cuantas, 0, null, ref parametros, ref owner);
            Assert.Equal(2, cuantas);
            Assert.Equal(2, filas.Length);
            Assert.Equal("", parametros);
            parametros = new object[] { 2 };
            // A non-empty CommandText replaces the default select of the whole table, and Params
            // is bound as @p1: here ID = 2 selects one row.
            filas = (object[]) componente.AS_GetRecords("PRUEBA_LEER", -1, out cuantas, 0, "select NOMBRE from PRUEBA_LEER where ID = @p1", ref parametros, ref owner);
            Assert.Equal(1, cuantas);
            Assert.Equal(new object[] { "dos" }, filas[0]);
            Assert.Equal("", parametros);

            // The server matches Row against the table's first column, ID, and returns the first
            // matching row.
            Assert.Equal(new object[] { 2L, "dos" }, componente.AS_RowRequest("PRUEBA_LEER", 2, 0, ref owner));
            // AS_DataRequest echoes Data, so this shows how DBNull is sent: as a one-element array
            // holding an empty string.
            Assert.Equal(new object[] { "" }, componente.AS_DataRequest("PRUEBA_LEER", DBNull.Value));
        }

        [Fact]
        public void Escrituras_del_proveedor() {
            KNmHdeco componente = Conectado();
            Sql(componente, "create table PRUEBA_ESCRIBIR (ID, NOMBRE)");
            object owner = null;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // With no insert errors the server returns null, which reaches the caller as
            // DBNull.Value with an error count of 0.
            Assert.Equal(DBNull.Value, componente.AS_ApplyUpdates("PRUEBA_ESCRIBIR", delta, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = new object[] { 3 };
            // This changes ID 2 to 3, so the query for IDs 1 and 3 must find both rows.
            componente.AS_Execute("PRUEBA_ESCRIBIR", "update PRUEBA_ESCRIBIR set ID = @p1 where ID = 2", ref parametros, ref owner);
            Assert.Equal(2, Sql(componente, "select * from PRUEBA_ESCRIBIR where ID in (1, 3)").Length);
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_entra_de_nuevo_y_repite_salvo_AS_Execute() {
            KNmHdeco componente = Conectado();
            // Each restart loses every session and the in-memory database. The server recreates
            // PROGRAMAS empty, so cuantas is 0, and the calls only succeed because the component
            // logs in again and repeats them. AS_Execute is not repeated and throws instead.
            servidor.Reiniciar();
            Assert.Single(Sql(componente, "select 1"));
            servidor.Reiniciar();
            object parametros = DBNull.Value, owner = null;
            componente.AS_GetRecords("PROGRAMAS", -1, out int cuantas, 0, "", ref parametros, ref owner);
            Assert.Equal(0, cuantas);
            servidor.Reiniciar();
            parametros = new object[0];
            Assert.Throws<COMException>(() => componente.AS_Execute("PROGRAMAS", "delete from PROGRAMAS", ref parametros, ref owner));
        }

        [Fact]
        public void Dispose_cierra_el_canal() {
            KNmHdeco componente = Conectado();
            // After Dispose the channel is closed, so any later call fails with COMException.
            componente.Dispose();
            Assert.Throws<COMException>(() => componente.Generic(new object[] { 1 }, out _));
        }
    }
}
