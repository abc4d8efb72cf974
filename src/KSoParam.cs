/*
 * Exposes a WCF service to COM clients. KSoParam implements the Midas IAppServer calls and
 * IKSoParam, forwarding each call to the IKSoParamWCF channel held in com, adapting COM values
 * such as DBNull and scalar variants to the object arrays the contract expects, and turning every
 * failure it catches into a COMException. Set_Appserver must run first, since com is null until
 * then, and ProgramLogin stores its input in g_data_in for later re-logins. When a
 * CommunicationException hits AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams or AS_RowRequest, InicializaServer rebuilds the channel from the stored endpoint,
 * logs in again with that input, and the call is repeated once. Every other method reports the
 * failure without reconnecting, and Dispose closes or aborts the channel.
 */
namespace KSoParamBD
{
    using Midas;
    using System;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using KSoParamBD.ServiceReference;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("4318E43A-0569-4484-bf53-0801da36b254"), ProgId("KSoParamBD.KSoParam")]
    public class KSoParam : IAppServer, IKSoParam, IDisposable
    {
        /// <summary>
        /// Holds the input of the latest ProgramLogin call, which InicializaServer replays after a
        /// reconnect. It stays null until ProgramLogin is first called, and in that case the replay
        /// sends a null array.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login, and g_Txterror becomes the COMException
        /// text when that login returns nonzero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Appended to the exception type name for timeouts, and for communication failures in the
        /// non-AS methods other than ProgramLogin, so the COM caller sees an inactivity notice
        /// asking for a new login instead of the transport text. ProgramLogin never uses it.
        /// </summary>
        private string message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Endpoint from the last Set_Appserver call, kept so InicializaServer can rebuild the
        /// channel to the same place.
        /// </summary>
        private string g_address;
        private string g_serviceName;
    
       //***** Internal use only!
       private void InicializaServer(){
            // The failed channel is replaced first, and the login has to be repeated because the
            // contract requires sessions and the new channel starts its own.
            this.Set_Appserver(g_address, g_serviceName);
            // Any nonzero result, including the -1 that ProgramLogin returns on timeout, stops the
            // retry and uses the login's error text as the COMException message.
            if(this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0 ) {
                throw new COMException(g_Txterror);
            }
        }
        
        // Agregar argumentos a la creación del canal.
        public void Set_Appserver(string address, string serviceName) { 
            g_address = address;
            g_serviceName = serviceName;
            // Replaces com with a new channel on every call, aborting the previous one. Calling this
            // again switches all later calls to the new endpoint.
            if (com != null) ((IClientChannel)com).Abort();
            // Dispose, ProgramLogin and this method cast com to IClientChannel, so the wrapper's
            // Channel must be a WCF client channel as well as an IKSoParamWCF proxy.
            com =  new KactusDiscovery.ServiceWrapper<IKSoParamWCF>(address, serviceName).Channel;  
        }

        private void OnChannelFaulted(object sender, EventArgs e) {

        }

        /// <summary>
        /// A faulted WCF channel must be aborted, because Close on a faulted channel throws. Any
        /// other state gets a normal close, and a close that fails on a dropped session aborts.
        /// </summary>
        public void Dispose()
        {
            // There is nothing to release when Set_Appserver was never called.
            if (com != null)
            {
                IClientChannel client = (IClientChannel)com;
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    try
                    {
                        client.Close();
                    }
                    catch (CommunicationException)
                    {
                        client.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Null until Set_Appserver runs, so calling a service method before that hits a
        /// NullReferenceException, which the method's catch-all returns as a COMException.
        /// </summary>
        private IKSoParamWCF com;
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object value;
            try
            {
                // A null result is turned into DBNull.Value, which COM sees as a null variant
                // rather than an empty one.
                value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                {
                    return DBNull.Value;
                }
                return value;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the reconnect handler or service-side faults would trigger a reconnect.
                // Faults pass on only their message.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt, the login replayed and the call repeated once. An
                // exception from this second attempt is not caught by the handlers below, so it
                // leaves the method without the COMException wrapping.
                this.InicializaServer();
                value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                {
                    return DBNull.Value;
                }
                return value;
            }
            catch (TimeoutException e)
            {
                // Timeouts report only the type name and the inactivity message, dropping the
                // original text.
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (Exception e)
            {
                // Everything else, such as a null com, keeps its type name followed directly by
                // its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM inputs are reshaped for the contract: a null command text becomes an empty
            // string, and Params is wrapped in a one-element array unless it already is one. For
            // example, Params = 5 is sent as {5}, DBNull as {""}, and an object[] of three values
            // as that same array.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] objArray;
            if (Params is object[])
            {
                objArray = (object[])Params;
            }
            else
            {
                objArray = new object[1];
                objArray[0] = Params;
            }
            object records;
            try
            {
                records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                // Params is reset to an empty string, so values the service returns through the
                // ref array are not passed back to the COM caller.
                Params = "";
                return records;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return records;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            // Only DBNull is replaced, by {""}. Any other value is cast to object[] before the
            // try, so a scalar throws an InvalidCastException that bypasses the handlers below,
            // and a null is sent as a null array.
            if (!(Data is DBNull))
            {
                objArray = (object[])Data;
            }
            else
            {
                objArray = new object[1];
                objArray[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objArray);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, objArray);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // This call takes no arguments, and the reconnect and error mapping match
                // AS_ApplyUpdates, but a null result is returned as is rather than as DBNull.
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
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
                // OwnerData goes to the service by reference, so the service's value replaces the
                // caller's when the call succeeds.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed through untouched, without the DBNull or array conversions used
                // for AS_GetRecords and AS_DataRequest.
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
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
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the other AS_ methods, a dropped connection is not reconnected here, and
                // it surfaces with the transport's own message.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so a later reconnect replays this input even
                // if this login failed.
                g_data_in = p_data_in;
                object[] dataOut;
                // A p_data_in that is not an object[] throws InvalidCastException inside the try,
                // and the last handler reports only its message.
                int result = this.com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {   
                // Verificar estado del canal cuando la excepción ha sido levantada.
                IClientChannel clientChannel = (IClientChannel)com;
                // Both outcomes give the same COMException with the transport message, and no
                // reconnect is tried in either.
                if (clientChannel.State != CommunicationState.Opened) { 
                    throw new COMException(e.Message);
                }
                // El canal esta abierto pero se retorno una excepción. 
                throw new COMException(e.Message);   
            }
            catch (TimeoutException e)
            {
                // A timeout is returned as the failed result -1 with the message in p_txtError,
                // instead of as an exception, so InicializaServer does not retry unauthenticated.
                p_data_out = 0;
                // Here p_data_out is the integer 0 rather than an array, so callers should test
                // for -1 before reading it.
                p_txtError = e.Message;
                return -1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objArray;
            // DBNull is sent as {""}. Anything else is cast to object[] before the try, so a
            // scalar escapes as an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                objArray = new object[1];
                objArray[0] = "";
            }
            else
            {
                objArray = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = this.com.Generic(objArray, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect, and a dropped connection is reported like a timeout,
                // as the type name plus the inactivity message.
                throw new COMException(e.GetType().FullName + message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's DateTime is returned unchanged. Communication failures and timeouts
                // both become the inactivity message, joined to the type name by two spaces like
                // the rest of this group.
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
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
                // This call has no result, and its errors are mapped as in BuscarFechaServidor.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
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
                object[] dataOut;
                // pArrPrograma is cast inside the try, so a non-array argument becomes a
                // COMException naming InvalidCastException. The service's array comes back through
                // pDataOUT.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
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
                // Returns the service's integer unchanged, and the pDataIN cast is inside the try,
                // as in the other methods of this group.
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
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
                // This call has no result, so success is known only by the absence of a
                // COMException.
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                // The service's error text comes back in pStError alongside the result code, while
                // faults, transport failures and timeouts still become COMException.
                int result = this.com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
