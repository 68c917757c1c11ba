/*
 * Exposes a WCF service to COM callers through two interfaces, the Midas IAppServer calls and
 * IKNmHdeco, by forwarding each call to the channel held in com. Set_Appserver must run first to
 * create that channel, and ProgramLogin's input is saved in g_data_in for later replay. On a
 * CommunicationException or TimeoutException, some methods call InicializaServer, which rebuilds
 * the channel from the saved host and port, repeats the login, and then retries the call once; the
 * others only report the failure. Exceptions raised inside the try blocks reach COM callers as
 * COMException.
 */
using System;
using System.ServiceModel;
using Midas;

namespace KNmHdecoBD {

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("E8B3EC28-ED10-4524-9442-798DBDCBD4D2")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("KNmHdecoBD.KNmHdeco")]
    public class KNmHdeco : IKNmHdeco, Midas.IAppServer, IDisposable {

        /// <summary>
        /// WCF channel proxy created by Set_Appserver; it is null until then, so a forwarded call
        /// made earlier fails with NullReferenceException, which the general catch wraps as
        /// COMException. It is cast to IClientChannel to close or abort it.
        /// </summary>
        private ServiceReference.IKNmHdecoWCF com;

        /// <summary>
        /// Inactivity text used instead of the exception's own message when several methods report
        /// a CommunicationException or TimeoutException; it is prefixed with the exception type
        /// name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer after a
        /// reconnect; it is null if no login has run.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of the replayed login and becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that InicializaServer can build a new channel to the
        /// same server.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any service method.
        /// </summary>
        public KNmHdeco() {
        }
        /// <summary>
        /// Rebuilds the channel and logs in again with the saved input. Only a return of 1 counts
        /// as failure here. ProgramLogin returns 0 when the login itself hits a communication error
        /// or timeout, so that case does not throw, and the caller's retry then runs on the new
        /// channel.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        #region IAppServer Members

        /// <summary>
        /// Returns DBNull.Value in place of null, so the COM caller receives a null variant rather
        /// than an empty one. Catch order matters: FaultException derives from
        /// CommunicationException, so it must come first to be reported without a reconnect.
        /// TimeoutException is unrelated and is also retried once after InicializaServer. An
        /// exception thrown by a retry leaves the method unwrapped, because sibling catch clauses
        /// do not cover each other.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) {
                    return DBNull.Value;
                } else {
                    return result;
                }
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) {
                    return DBNull.Value;
                } else {
                    return result;
                }
            } catch (TimeoutException) {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) {
                    return DBNull.Value;
                } else {
                    return result;
                }
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the arguments before forwarding. A null CommandText becomes an empty string,
        /// and Params is always sent as an array: Params = 5 is sent as { 5 }, DBNull as { "" },
        /// and an existing object[] as is. Reconnect-and-retry handling matches AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) {
                CommandText = "";
            }
            if (Params is DBNull) {
                Params = "";
            }
            object[] dataIn;
            if (Params is object[] && !(Params is DBNull)) {
                dataIn = (object[]) Params;
            } else {
                dataIn = new object[1];
                dataIn[0] = Params;
            }
            try {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                // The caller's Params is set to an empty string after each call that returns;
                // anything the service writes back into dataIn is not copied to it.
                Params = "";
                return result;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                Params = "";
                return result;
            } catch (TimeoutException) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                Params = "";
                return result;
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data other than DBNull must already be an object[]. The cast sits before the try block,
        /// so another type raises InvalidCastException without COMException wrapping. DBNull is
        /// sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) {
            object[] dataIn;
            if (!(Data is DBNull)) {
                dataIn = (object[]) Data;
            } else {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            try {
                return com.AS_DataRequest(ProviderName, dataIn);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataIn);
            } catch (TimeoutException e) {
                // A timeout is reported, not retried, as the exception type name joined to the
                // inactivity text with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards with no arguments. A CommunicationException other than a fault triggers one
        /// reconnect and retry, while a timeout is only reported, with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_GetProviderNames; OwnerData passes by reference to
        /// the service and back.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_GetProviderNames. Row is forwarded unchanged, unlike
        /// AS_DataRequest, which converts its argument to an array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A CommunicationException is reported with its own message, and a
        /// timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region IKNmHdeco Members

        /// <summary>
        /// Saves the endpoint values so InicializaServer can rebuild the channel later. Calling
        /// this again closes the old channel first, or aborts it when it is broken and cannot close.
        /// </summary>
        public void Set_Appserver(string host, string port) {
            g_host = host;
            g_port = port;
            if (com != null) {
                try {
                    ((IClientChannel) com).Close();
                } catch (Exception) {
                    ((IClientChannel) com).Abort();
                }
            }
            // The new channel is created even when closing the old one failed, so com refers to a
            // fresh channel once this line has run.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmHdecoWCF>(host, port).Channel;
        }

        /// <summary>
        /// p_data_in must be an object[] or null; another type ends in InvalidCastException,
        /// reported as COMException. A communication error or timeout does not throw: the method
        /// returns 0, sets p_data_out to the integer 0 and passes the exception message in
        /// p_txtError. Other return values come from the service, and InicializaServer treats 1 as
        /// a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                // The input is saved before the cast and the call, so InicializaServer replays it
                // even when this login fails.
                this.g_data_in = p_data_in;
                object[] dataIN = (object[]) (p_data_in);
                object[] dataOut;
                int result = com.ProgramLogin(dataIN, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            } catch (TimeoutException e) {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as { "" }, and other values must be object[]. That cast is outside the
        /// try, so a wrong type is not wrapped. No reconnect happens: communication errors and
        /// timeouts both give the type name plus the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT) {
            object[] dataIN;
            if (pDataIN is DBNull) {
                dataIN = new object[1];
                dataIN[0] = "";
            } else {
                dataIN = (object[]) (pDataIN);
            }
            try {
                object[] dataOut;
                int result = com.Generic(dataIN, out dataOut);
                pDataOUT = dataOut;
                return result;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. From here down, messages separate the exception type
        /// name from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code string unchanged, with errors reported as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast to object[] inside the try, so a wrong type becomes a COMException.
        /// The service's output array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                object[] arrProgramas = (object[]) (pArrPrograma);
                object[] dataOut;
                com.BuscarPathProgramaArreglo(arrProgramas, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; a non-array pDataIN becomes a
        /// COMException that carries the InvalidCastException type name.
        /// </summary>
        public int GenerarRMT(object pDataIN) {
            try {
                object[] dataIN = (object[]) (pDataIN);
                return com.GenerarRMT(dataIN);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards pDataIN as an object[] and returns nothing, with errors reported as in
        /// BuscarFechaServidor.
        /// </summary>
        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] dataIN = (object[]) (pDataIN);
                com.AsignaEmpresa(dataIN);
                return;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The only IKNmHdeco method that retries. After a CommunicationException or timeout it
        /// reconnects through InicializaServer and repeats the cast and the call once. pStError
        /// carries the service's error text, and the result is returned unchanged.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                object[] dataIN = (object[]) (pDataIN);
                object[] dataOut;
                int result = com.EjecutarSQL(dataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException) {
                InicializaServer();
                object[] dataIN = (object[]) (pDataIN);
                object[] dataOut;
                int result = com.EjecutarSQL(dataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            } catch (TimeoutException) {
                InicializaServer();
                object[] dataIN = (object[]) (pDataIN);
                object[] dataOut;
                int result = com.EjecutarSQL(dataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        /// <summary>
        /// Aborts a faulted channel, because Close on a faulted WCF channel throws; otherwise it
        /// closes the channel normally. com keeps its reference afterwards.
        /// </summary>
        public void Dispose() {
            if (com != null) {
                if (((IClientChannel) com).State == CommunicationState.Faulted) {
                    ((IClientChannel) com).Abort();
                } else {
                    ((IClientChannel) com).Close();

                }
            }
        }
        #endregion
    }
}
