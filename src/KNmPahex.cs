/*
 * Exposes a COM-visible class that forwards each call to a session-based WCF channel and turns WCF
 * errors into COMException for COM callers. Set_Appserver must run first to build the channel, and
 * ProgramLogin keeps its input so InicializaServer can rebuild the channel and log in again. On a
 * CommunicationException, several members call InicializaServer and then send the request once
 * more; the rest only report the error. Most timeouts end in a COMException. Object parameters
 * arriving from COM are cast or wrapped into object[] before they reach the channel, and Dispose
 * closes or aborts that channel.
 */
using System;
using System.ServiceModel;
using Midas;
using KNmPahexBD.ServiceReference;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmPahexBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0501BDA5-A66D-460D-985B-F7796F762210")]
    [ProgId("KNmPahexBD.KNmPahex")]
    public class KNmPahex : IKNmPahex, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a call made earlier fails with a
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        IKNmPahexWCF com;
        /// <summary>
        /// Appended to the exception type name when a call fails by timeout or lost connection; the
        /// text tells the user that the idle time ran out and asks them to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input given to ProgramLogin, stored before the cast so InicializaServer can replay
        /// it even if that first login failed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the replayed login inside InicializaServer; g_Txterror
        /// becomes the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Last address passed to Set_Appserver, reused each time the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        public KNmPahex()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the last address values and replays the last login input. The
        /// service contract requires a session, so a new channel has no login until ProgramLogin
        /// runs again. A login result of 1 aborts the retry with the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel first, so a faulted channel is dropped
            // instead of being reused.
            Set_Appserver(g_servidor, g_puerto);

            // ProgramLogin catches connection and timeout failures itself and returns 1, so a
            // failed replay ends here as a COMException rather than leading into another
            // reconnect.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region IAppServer Members

        /// <summary>
        /// Keeps the server and port so InicializaServer can recreate the channel after a drop. This
        /// must be called before any other member, because com stays unset until then.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Abort is used instead of Close because Close throws on a faulted channel, and the
            // old channel may be faulted when this runs from InicializaServer.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Dispose and this method cast the channel to IClientChannel, so the object taken from
            // the wrapper must also implement that interface.
            com = new ServiceWrapper<IKNmPahexWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// Sends a delta to the named provider and returns the service result; a lost connection
        /// gets one reconnect and one resend, while a timeout only reconnects and then throws.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retorno;
            try
            {
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database-null
                // value instead of a null reference.
                if (retorno == null)
                    return DBNull.Value;
                else
                    return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the CommunicationException one, or service faults would trigger a
                // reconnect and a resend.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The second call is not wrapped in a try, so a second failure reaches the COM
                // caller as the raw exception instead of a COMException.
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                    return DBNull.Value;
                else
                    return retorno;
            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta before the timeout, so it is not resent.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // The full type name is prefixed with no separator, for example
                // System.InvalidCastException directly followed by its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises COM inputs before fetching records: a null command text becomes an empty
        /// string, and Params reaches the service as an object[] in every case.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // DBNull is turned into an empty string and then wrapped like any other scalar, so
            // DBNull becomes a one-element array holding an empty string and the value 5 becomes
            // an array holding 5.
            if (Params is DBNull)
                Params = "";

            object[] pvParams;
            // Only an existing object[] passes through unchanged; the array is built before the
            // try, so the second attempt sends the same values.
            if (Params is Object[] && !(Params is DBNull))
                pvParams = (object[])Params;
            else
            {
                pvParams = new object[1];
                pvParams[0] = Params;
            }
            object retorno;
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pvParams, ref OwnerData);
                // After success the caller's Params is reset to an empty string; the array the
                // service hands back by ref is not passed on.
                Params = "";
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pvParams, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also gets a reconnect and a second
                // attempt.
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pvParams, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pvData;

            // Any Data other than DBNull must already be object[]; this cast sits outside the try,
            // so another type escapes as InvalidCastException instead of COMException.
            if (!(Data is DBNull))
                pvData = (object[])Data;
            else
            {
                // Same replacement as in AS_GetRecords: one element holding an empty string.
                pvData = new object[1];
                pvData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pvData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pvData);
            }
            catch (TimeoutException e)
            {
                // A timeout neither reconnects nor retries here; it reports the type name followed
                // by the idle-time message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern with no arguments: one reconnect and one retry on a lost
        /// connection, and a COMException for every other failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes to the service by ref, so the value it returns replaces the
                // caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is passed through as a plain object, with no DBNull or array conversion, unlike Data
        /// in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection is not retried here; it becomes a COMException carrying only
                // the WCF message, and the channel stays as it is until some other member
                // reconnects.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmPahex Members

        /// <summary>
        /// Returns the service's result code; a connection or timeout failure comes back as 1 with
        /// the error text instead of throwing, which InicializaServer relies on to stop.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input makes this cast throw, and the general catch reports it as a
                // COMException with the cast message.
                object[] parametrosIN = (object[])p_data_in;
                object[] parametrosOUT;
                int rsData = com.ProgramLogin(parametrosIN, out parametrosOUT, out p_txtError);
                p_data_out = parametrosOUT;
                return rsData;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The out value is then the boxed integer 0, not an array, so callers must check
                // the return code before reading it.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }


        /// <summary>
        /// A DBNull input is wrapped as in AS_DataRequest, and any other input must be object[]
        /// because the cast happens outside the try; a lost connection gets no reconnect here.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pvParams;
            if (pDataIN is DBNull)
            {
                pvParams = new object[1];
                pvParams[0] = "";
            }
            else
                pvParams = (object[])pDataIN;

            try
            {
                object[] DataOUT;
                int rsData = com.Generic(pvParams, out DataOUT);
                pDataOUT = DataOUT;
                return rsData;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time; its failures put two spaces between the type name
        /// and the text, unlike the AS_ members.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A lost connection here, and in the three methods that follow, is reported
                // without reconnecting, so the channel is only rebuilt by a later call to a
                // retrying member.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a wrong input type becomes a COMException;
                // pDataOUT is assigned only when the call succeeds.
                object[] pvPrograma = (object[])pArrPrograma;
                object[] DataOUT;
                com.BuscarPathProgramaArreglo(pvPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pvParams = (object[])pDataIN;
                // The result code from the service is returned unchanged.
                return com.GenerarRMT(pvParams);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pvParams = (object[])pDataIN;
                com.AsignaEmpresa(pvParams);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service result code and error text; a lost connection gets one reconnect and
        /// one resend, while a timeout reconnects and then throws.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pvParams = (object[])pDataIN;
                object[] DataOUT;
                int rsData = com.EjecutarSQL(pvParams, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return rsData;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the array built in the try block is out of scope
                // in this catch.
                object[] pvParams = (object[])pDataIN;
                object[] DataOUT;
                int rsData = com.EjecutarSQL(pvParams, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return rsData;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement before the timeout, so it is not resent.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close throws in that state; when Set_Appserver
        /// never ran there is no channel and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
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
