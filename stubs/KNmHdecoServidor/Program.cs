// Stand-in for the application server's KNmHdecoWCF service, which can't be had here. Run with Mono:
//   mono stubs/KNmHdecoServidor/bin/Debug/net48/KNmHdecoServidor.exe PORT
// It listens on net.tcp://localhost:PORT/IKNmHdecoWCF and keeps one in-memory SQLite database with
// the tables PROGRAMAS and SALIDAS for the life of the process.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmHdecoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmHdecoServidor {

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmHdecoWCF : IKNmHdecoWCF {

        internal static SqliteConnection db;
        private string usuario;
        private string empresa;

        private void Sesion() {
            if (usuario == null) {
                throw new FaultException("Sesión no iniciada");
            }
        }

        /// <summary>Runs sql with valores as @p1, @p2, ... and returns its rows (at most max when max >= 0).</summary>
        internal static object[] Filas(string sql, object[] valores, int max = -1) {
            lock (db) {
                using (SqliteCommand cmd = new SqliteCommand(sql, db)) {
                    for (int i = 0; valores != null && i < valores.Length; i++) {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    }
                    List<object> filas = new List<object>();
                    using (SqliteDataReader r = cmd.ExecuteReader()) {
                        while ((max < 0 || filas.Count < max) && r.Read()) {
                            object[] fila = new object[r.FieldCount];
                            for (int i = 0; i < fila.Length; i++) {
                                fila[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                            }
                            filas.Add(fila);
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        private static string Tabla(string nombre) {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The first column of each row of sql.</summary>
        private static object[] PrimeraColumna(string sql, object[] valores) {
            object[] filas = Filas(sql, valores);
            for (int i = 0; i < filas.Length; i++) {
                filas[i] = ((object[]) filas[i])[0];
            }
            return filas;
        }

        private static object[] Columnas(string tabla) {
            return PrimeraColumna("select name from pragma_table_info(@p1)", new object[] { tabla });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = "";
            if (user == "" || clave == "") {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Sesion();
            Filas("insert into SALIDAS (COD_PROG, USUARIO, EMPRESA, FECHA) values (@p1, @p2, @p3, @p4)", new object[] { pStCodProg, usuario, empresa, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Sesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++) {
                object[] rutas = PrimeraColumna("select RUTA from PROGRAMAS where COD_PROG = @p1", new object[] { pArrPrograma[i] });
                pDataOUT[i] = rutas.Length > 0 ? rutas[0] : "";
            }
        }

        public int GenerarRMT(object[] pDataIN) {
            Sesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Sesion();
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            pStError = "";
            try {
                pDataOUT = Filas(Convert.ToString(pDataIN[0]), valores);
                return 0;
            } catch (SqliteException e) {
                pStError = e.Message;
                pDataOUT = new object[0];
                return 1;
            }
        }

        public object AS_GetProviderNames() {
            Sesion();
            return PrimeraColumna("select name from sqlite_master where type = 'table'", null);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Sesion();
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + Tabla(ProviderName) : CommandText;
            object[] filas = Filas(sql, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Sesion();
            string columna = Tabla(Convert.ToString(Columnas(ProviderName)[0]));
            object[] filas = Filas("select * from " + Tabla(ProviderName) + " where " + columna + " = @p1", new object[] { Row }, 1);
            return filas.Length > 0 ? filas[0] : null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Sesion();
            return Data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Sesion();
            List<object> errores = new List<object>();
            foreach (object fila in (object[]) Delta) {
                object[] valores = (object[]) fila;
                string[] nombres = new string[valores.Length];
                for (int i = 0; i < valores.Length; i++) {
                    nombres[i] = "@p" + (i + 1);
                }
                try {
                    Filas("insert into " + Tabla(ProviderName) + " values (" + string.Join(", ", nombres) + ")", valores);
                } catch (SqliteException e) {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Sesion();
            Filas(CommandText, Params as object[]);
        }
    }

    /// <summary>Mono's serializer ignores ServiceKnownType on synchronous operations: object[] is added here.</summary>
    internal class Serializador : DataContractSerializerOperationBehavior {

        public Serializador(OperationDescription operacion) : base(operacion) {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) {
            List<Type> tipos = new List<Type>(knownTypes) { typeof(object[]) };
            return new DataContractSerializer(type, name, ns, tipos);
        }
    }

    /// <summary>Mono's faults carry no RelatesTo header, so the client would drop them: it is set here.</summary>
    internal class Errores : IErrorHandler {

        public bool HandleError(Exception error) {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
            MessageFault contenido = MessageFault.CreateFault(new FaultCode("Sender"), error.Message);
            fault = Message.CreateMessage(version, contenido, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program {

        public static void Main(string[] args) {
            KNmHdecoWCF.db = new SqliteConnection("Data Source=:memory:");
            KNmHdecoWCF.db.Open();
            KNmHdecoWCF.Filas("create table PROGRAMAS (COD_PROG, RUTA)", null);
            KNmHdecoWCF.Filas("create table SALIDAS (COD_PROG, USUARIO, EMPRESA, FECHA)", null);
            ServiceHost host = new ServiceHost(typeof(KNmHdecoWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmHdecoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKNmHdecoWCF");
            foreach (OperationDescription operacion in endpoint.Contract.Operations) {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) {
                dispatcher.ErrorHandlers.Add(new Errores());
            }
            Console.WriteLine("KNmHdecoServidor escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
