/*
 * Exposes a session-based service channel to COM clients. Each public method forwards its
 * arguments to the channel in com and turns failures into COMException. Set_Appserver must run
 * first to build the channel, and ProgramLogin records its input so that InicializaServer can
 * rebuild the channel and log in again after a communication error or timeout. AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest then repeat the request
 * once; AS_ApplyUpdates and EjecutarSQL log in again but still throw; the rest throw without
 * reconnecting. ProgramLogin is the exception, reporting transport failures through its return
 * value.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace ServiceClient
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("05FBBA6C-C93E-487B-ABCE-9F96DF247A8D")]
    [ProgId("KNmRsiieBD.KNmRsiie")]
    public class ServiceGateway : IServiceGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The live channel used by every forwarding call; only Set_Appserver assigns it, so it
        /// stays null until Set_Appserver has run once.
        /// </summary>
        ServiceReference.IGatewayContract com;

        /// <summary>
        /// Text appended to the exception type name on transport failures; AS_ methods and Generic
        /// join the two with no separator, the other methods with two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last input given to ProgramLogin, kept so that InicializaServer can send the same login
        /// again on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login; g_Txterror becomes the COMException message
        /// when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint last passed to Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        string g_host;
        string g_service;

        /// <summary>
        /// Creates no channel, so com is null until Set_Appserver runs; a forwarding call made
        /// before that fails with a NullReferenceException, which the general catch reports as a
        /// COMException.
        /// </summary>
        public ServiceGateway()
        {

        }

        /// <summary>
        /// Every caller runs this from inside a catch block, so a COMException thrown here replaces
        /// the error that led to the reconnect.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_service);
            // Replays the last login payload stored by ProgramLogin; a result of 1 means the
            // service refused the login or could not be reached, and its error text is raised to
            // the COM caller.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
         }

        #region Methods
        /// <summary>
        /// The endpoint is stored before the channel is built so that a later reconnect targets the
        /// same host and service; calling this again moves the client to a new endpoint and ends
        /// the current session.
        /// </summary>
        public void Set_Appserver(string host, string service)
        {
            g_host = host;
            g_service = service;

            // The previous channel, if any, is released before it is replaced.
            Dispose();
            com = new ServiceWrapper<ServiceReference.IGatewayContract>(host,service).Channel;
        }
        
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }



        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first: an
            // error the service itself reported passes on with its message alone and no reconnect.
            // TimeoutException is not a CommunicationException and needs its own catch.
            try
            {
                // A null result becomes DBNull.Value, which COM marshals as a null variant instead
                // of an empty one.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The server may have applied the delta before the channel failed, so it is not
                // sent again: the session is logged in again and the caller gets a COMException.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
             
                // Any other error, such as the NullReferenceException raised when Set_Appserver
                // has not run, is reported with its type name and message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] oParams;
            // A DBNull argument has already become an empty string above, so it is wrapped as a
            // one-element array.
            if (Params is object[])
            {
                // An array from COM is sent as it is, so its elements form the parameter list the
                // service receives.
                oParams = (object[])Params;
            }
            else
            {
                oParams = new object[1];
                oParams[0] = Params;

            }
            try
            {
                // Whatever the service writes back into oParams is dropped, and the caller's
                // Params comes back as an empty string on each successful path.
                object aux = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return aux;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a communication error (and, only in this method, after a timeout as well),
                // the request is sent once more on the rebuilt session. If that second call fails,
                // its exception leaves the method as it is, not as a COMException.
                InicializaServer();
                object aux = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return aux;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object aux = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return aux;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;
            // Any non-DBNull value is cast to object[] outside the try, so a non-null value that
            // is not an array raises InvalidCastException directly to the caller.
            if (!(Data is DBNull))
            {
                pData = (object[])Data;
            }
            else
            {
                pData = new object[1];
                pData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication error leads to a reconnect and a single repeat; a timeout
                // is reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as AS_DataRequest, as do AS_GetParams and AS_RowRequest: one
        /// repeat after reconnecting on a communication error, none after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName +  ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ calls, a communication error here neither reconnects nor repeats
        /// the command, and the caller gets only the exception message, without the type name or
        /// the fixed text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message); 
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message); 
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName  + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        
        #region Login Aplication Methods
        #region IServiceGateway Members
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                // Saved before the cast and the call, so even an attempt that fails or is refused
                // becomes the input that InicializaServer replays.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array argument throws InvalidCastException,
                // which the general catch reports as a COMException.
                object[] data = (object[])p_data_in;

                object[] pDataOUT;
                int aux = com.ProgramLogin(data, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return aux;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Transport failures during login return 1, as a refused login does, with the
                // exception text instead of throwing.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
                
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // DBNull is sent as a one-element array holding an empty string. Any other value is
            // cast outside the try, so a non-array raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }
            try
            {
                object[] pData;
                int aux = com.Generic(data, out  pData);
                pDataOUT = pData;
                
                return aux;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic never reconnects: a communication error or a timeout reaches the caller
                // as a COMException carrying the fixed text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #endregion

        #region IServiceGateway Members

        /// <summary>
        /// The service's DateTime is returned unchanged. This method and those below through
        /// AsignaEmpresa report transport failures without reconnecting.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
              throw new COMException(ex.GetType().FullName + "  " +ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A non-array pArrPrograma throws InvalidCastException inside the try, so it is
                // reported with its type name.
                object[] data = (object[])pArrPrograma;
                object[] pData;

                com.BuscarPathProgramaArreglo(data,pStParams,pStTipUsua,pStCodUsua,out  pData);
                // pDataOUT is set only after the call succeeds; every catch throws, so a COM
                // caller never receives a partial result.
                pDataOUT = pData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }

        #endregion

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // pStError is filled only by the service; every failure path throws instead of
                // setting it.
                object[] data = (object[])pDataIN;

                object[] pData;
                int aux = com.EjecutarSQL(data, out pData,out  pStError);
                pDataOUT = pData;
                return aux;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The server may have run the statement before the channel failed, so it is not
                // sent again: the session is logged in again and the caller gets a COMException.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                // After a timeout the statement may still have run on the server, so the same
                // re-login without a resend applies.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// com is not cleared here, so a call made after a plain Dispose still goes to the released
        /// channel; Set_Appserver replaces it right after calling this.
        /// </summary>
        public void Dispose()
        {
            if (com != null) // if we are using the server
            {
                // A faulted channel throws on Close, so it is aborted instead; so is a channel whose
                // session dropped before it noticed, which fails on Close.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                    return;
                }
                try
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
            }
        }
        #endregion
    }
}
