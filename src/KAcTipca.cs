/*
 * Exposes a session-based WCF service to COM clients. Each public method forwards its arguments
 * over the channel in com, converts COM variants to the object arrays the contract expects, and
 * rethrows failures as COMException. Set_Appserver must run first to store host and port and build
 * the channel; ProgramLogin then saves its input so InicializaServer can rebuild the channel and
 * replay the login. Some methods resend once after reconnecting and others only report the error,
 * so recovery is decided per method. FaultException is caught before CommunicationException
 * because it derives from it, so service faults never trigger a reconnect.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KAcTipcaBD.ServiceReference;
using System.ServiceModel;

namespace KAcTipcaBD
{
    /// <summary>
    /// The class is COM-creatable through its ProgId. AutoDual publishes a class interface with
    /// both late- and early-bound access, so changing the order or signatures of public members
    /// changes what COM clients see. The AS_ methods, which are not part of IKAcTipca, carry the
    /// Midas.IAppServer calls.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("F7887DD2-28FB-46C0-A10D-E5CC27C3A3D7")]
    [ProgId("KAcTipcaBD.KAcTipca")]
    public class KAcTipca : IKAcTipca, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Leaves com null. With com null, a forwarding call raises NullReferenceException, which
        /// lands in the catch-all handler and reaches the caller as a COMException.
        /// </summary>
        public KAcTipca()
        {
        }

        /// <summary>
        /// Proxy channel for the current session. Each Set_Appserver call replaces it, and it is
        /// cast to IClientChannel for Abort and Close.
        /// </summary>
        private IKAcTipcaWCF com;

        
        /// <summary>
        /// A lost connection triggers a reconnect and one resend. The resend runs inside the catch
        /// clause, so an exception from it leaves the method unwrapped, because sibling catch
        /// clauses do not cover code in a catch block.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant instead of an empty reference.
                return (x == null) ? DBNull.Value : x;
            }
            catch (FaultException x)
            {
                // Service faults keep only their message, without the type name that the other
                // handlers prepend.
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                // InicializaServer rebuilds the channel and replays the saved login. If that login
                // fails it throws a COMException itself, and no resend happens.
                InicializaServer();
                object y = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (y == null) ? DBNull.Value : y;
            }
            catch (TimeoutException x)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                InicializaServer();
                throw new COMException(x.GetType().FullName + x.Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before forwarding: a null command becomes an empty string, and
        /// Params always reaches the service as an object array. Unlike AS_ApplyUpdates, this read
        /// is resent after both a lost connection and a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives [""] rather than a null element.
            if (Params is System.DBNull)
                Params = "";

            object[] parameters;
            // An object[] is passed through as it is; any other single value, for example 5, is
            // wrapped as the one-element array [5].
            if (Params is object[])
                parameters = (object[])Params;
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            try
            {
                object x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params is reset to an empty string for the caller, so values the service wrote
                // into parameters are not handed back through the ref argument.
                Params = "";
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                InicializaServer();
                object y = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return y;
            }
            catch (TimeoutException x)
            {
                InicializaServer();
                object y = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return y;
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// escapes as InvalidCastException instead of COMException. DBNull is sent as the
        /// one-element array [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            if (!(Data is System.DBNull))
                data = (object[])Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                object x = com.AS_DataRequest(ProviderName, data);
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                InicializaServer();
                object y = com.AS_DataRequest(ProviderName, data);
                return y;
            }
            catch (TimeoutException x)
            {
                // Timeouts do not reconnect here. The caller gets the exception type name followed
                // by the fixed text in Message, not the timeout's own message.
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, this call is resent once after a lost connection but not after a
        /// timeout. The provider list is returned as whatever object the service gave, null
        /// included, with no DBNull mapping.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                object x = com.AS_GetProviderNames();
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                InicializaServer();
                object y = com.AS_GetProviderNames();
                return y;
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }
        
        /// <summary>
        /// OwnerData goes to the service by reference, so the value the service returns in it
        /// reaches the COM caller without change by this wrapper.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                object x = com.AS_GetParams(ProviderName, ref OwnerData);
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                InicializaServer();
                object y = com.AS_GetParams(ProviderName, ref OwnerData);
                return y;
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as a plain object; the contract's known-type attribute is what allows
        /// an object array to travel in it.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                object x = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                InicializaServer();
                object y = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return y;
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// A command is never resent. A lost connection is reported with its own message, and the
        /// channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// The raw input is stored in g_data_in before anything else, so InicializaServer can
        /// replay this login later. A wrong input type then fails the cast inside the try and ends
        /// as a COMException. No reconnect is tried here, which also keeps InicializaServer, which
        /// calls this method, from recursing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int x = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.Message);
            }
            catch (TimeoutException x)
            {
                // A timeout during login is reported through the return value and error text
                // rather than as an exception, returning -1 with p_data_out set to 0.
                p_data_out = 0;
                p_txtError = x.Message;
                return -1;
            } 
            catch(Exception x)
            {
                throw new COMException(x.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]. Any other input must be an object[] and is cast before the
        /// try, so a wrong type escapes unwrapped. There is no reconnect: lost connections and
        /// timeouts are both reported with the fixed text in Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;

            try
            {
                object[] dataOut;
                int x = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        /// <summary>
        /// Failures carry the exception type name, two spaces, and then either the fixed Message
        /// text or the exception's own text. The same format is used by the methods below.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                DateTime x = com.BuscarFechaServidor();
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type reaches
        /// the caller as a COMException naming InvalidCastException. The service's output array
        /// becomes pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] paths;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out paths);
                pDataOUT = paths;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }

        /// <summary>
        /// The integer the service returns is passed back unchanged. Failures are never resent.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                int x = com.GenerarRMT((object[])pDataIN);
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }

        /// <summary>
        /// There is no resend on failure. After a lost connection or timeout the caller gets only
        /// the exception type name and the fixed Message text, so whether the server applied the
        /// call is not reported.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }

        /// <summary>
        /// This is the only method behind IKAcTipca that reconnects on a lost connection or timeout;
        /// it retries once only after a lost connection.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] op_out;
                int x = com.EjecutarSQL((object[])pDataIN, out op_out, out pStError);
                pDataOUT = op_out;
                return x;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                // If InicializaServer throws, the statement is not resent and the login error
                // reaches the caller instead.
                InicializaServer();
                object[] op_out2;
                int x2 = com.EjecutarSQL((object[])pDataIN, out op_out2, out pStError);
                pDataOUT = op_out2;
                return x2;
            }
            catch (TimeoutException x)
            {
                // The server may have run the statement before the timeout, so it is not run again.
                InicializaServer();
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + "  " + x.Message);
            }
        }
        
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer; it is null until
        /// ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and error text of a replayed login. Only g_Txterror is read, to
        /// build the COMException when the replay returns nonzero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Fixed text sent in place of the exception's own message by several timeout and
        /// lost-connection handlers.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused by InicializaServer to build a
        /// new channel.
        /// </summary>
        private string g_host;
        private string g_port;

        // Método para declarar el nuevo server
        private void InicializaServer()
        {
            // The channel is rebuilt first so the replayed login runs on the new session. Any
            // nonzero login result, including -1 from a login timeout, throws with the error text
            // that the service or the timeout supplied.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores host and port for later reconnects before touching the channel, then replaces
        /// com. It does not log in; InicializaServer is where it is paired with ProgramLogin.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The earlier channel, often faulted, is aborted before it is replaced.
            if (com != null)
                ((IClientChannel)com).Abort();
            // If this construction throws, com still refers to the aborted channel while g_host
            // and g_port already hold the new values.
            com = new ServiceWrapper<IKAcTipcaWCF>(valueA, valueB).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. A
        /// channel that was never created is skipped.
        /// </summary>
        public void Dispose()
        {
            if (null != com)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
