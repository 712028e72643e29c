/*
 * Exposes a WCF service to COM so that a Delphi Midas client can call it as an IAppServer, along
 * with a set of application calls, forwarding each call to the channel held in com. Set_Appserver
 * must run before anything else, because every method calls through com. ProgramLogin then records
 * its input so that a later reconnect can replay it. On a CommunicationException, the Midas data
 * calls other than AS_Execute, and also EjecutarSQL, call InicializaServer to rebuild the channel
 * and log in again, then repeat the call once. Failures that are not retried mostly leave as a
 * COMException whose text comes from the WCF error.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ValreviaDiscovery;
using KSlElegiBD.ServiceReference;

namespace KSlElegiBD
{
    /// <summary>
    /// AutoDual makes the class's public methods callable through a generated dual interface, and
    /// COM clients create the object by its ProgId, so changing the Guid or the ProgId means
    /// registering the class again.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("37F0B49D-A03C-4A31-B42B-AD871BA49139")]
    [ProgId("KSlElegiBD.KSlElegi")]
    public class KSlElegi : IKSlElegi, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Holds the WCF channel, which is created and replaced only by Set_Appserver and closed or
        /// aborted by Dispose. It is null until Set_Appserver runs, so an earlier call fails with a
        /// NullReferenceException that the catch-all wraps into a COMException.
        /// </summary>
        IKSlElegiWCF com;
        /// <summary>
        /// Holds the last login input. ProgramLogin writes it on every call, even one that then
        /// fails, and InicializaServer replays it.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Holds the error text of the replayed login, which becomes the COMException message when
        /// that replay returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Holds the endpoint values from the last Set_Appserver, which InicializaServer reuses to
        /// rebuild the same channel.
        /// </summary>
        string g_servidor;
        string g_puerto;
        /// <summary>
        /// This fixed text is appended to the exception type name for timeouts and for some lost
        /// connections. Where there is no separator, a timeout yields "System.TimeoutException"
        /// followed directly by this text; methods that add "  " put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region "Apoyo Delphi"

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No channel
        /// exists yet, so Set_Appserver must be called before any other method.
        /// </summary>
        public KSlElegi()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the endpoint values saved by Set_Appserver and repeats the
        /// last login with the saved g_data_in. A login that returns 1 becomes a COMException
        /// carrying its error text, so the retry in the caller never runs.
        /// </summary>
        private void InicializaServer()
        {
            // Rebuilding aborts the broken channel first, so the login below runs on a new
            // channel.
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region Delphi

        /// <summary>
        /// Retries once after re-login on a lost connection; a second failure inside the catch
        /// escapes unwrapped. A timeout logs in again but is not retried, since the server may
        /// already have applied the delta. A null result becomes DBNull.Value so the COM caller
        /// receives a Variant null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object r;
            try
            {
                r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return DBNull.Value;
                }
                return r;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the one below; otherwise a fault reported by the server would trigger a
                // re-login and a retry. The server's fault text passes through without the type
                // name.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return DBNull.Value;
                }
                return r;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Anything else, including a NullReferenceException when com is unset, becomes a
                // COMException whose text is the exception type name followed directly by its
                // message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
           
             // The contract sends CommandText and Params as typed values, so Variant nulls are
             // replaced first: a null CommandText becomes "", and a DBNull Params becomes ""
             // before the wrapping below.
             if (CommandText == null)
            {
                CommandText = ""; 
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] arr;
             // Params reaches the service as an array. An object[] passes through and any single
             // value is wrapped: DBNull becomes { "" }, 5 becomes { 5 }, and a null reference
             // becomes { null }, since null is not an object[].
             if (Params is object[])
             {
                 arr = (object[])Params;
             }
             else
             {

                 arr = new object[1] { Params };
             }

            object obj;
            try
            {
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // On success the caller's Params is reset to "", whatever the service wrote back
                // into arr.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, this method also retries a timeout after re-login, so a
                // second timeout here leaves the method as an unwrapped TimeoutException.
                InicializaServer();
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;
            // DBNull is sent as the one-element array { "" }; any other Data must already be an
            // object[] for this cast to succeed.
            if (!(Data is DBNull))
            {
                arr = (object[])Data;
            }
            else
            {
                arr = new object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection triggers a re-login and resends the same arr once. A timeout,
                // below, only reports Message and does not reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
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
                // This follows the same one-retry pattern: a second CommunicationException from
                // this call is not caught and reaches the COM caller unwrapped.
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
                throw new COMException(ex.GetType().FullName + ex.Message);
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
                // AS_Execute never reconnects. A lost connection is rethrown with only the WCF
                // message, and com is left in place.
                throw new COMException(ex.Message);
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

        /// <summary>
        /// Stores the input before the call so InicializaServer can repeat this login. A lost
        /// connection or timeout returns 1 with the error in p_txtError instead of throwing, and
        /// p_data_out then holds 0 rather than an array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] obj;
                // The cast runs after g_data_in is stored, so a non-array input is still
                // remembered, and its InvalidCastException comes back through the last catch as a
                // COMException carrying only the message.
                int sol = com.ProgramLogin((object[])p_data_in, out obj, out p_txtError);
                p_data_out = obj;
                return sol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                // Returning 1 here is what InicializaServer turns into a COMException; a server
                // result of 1 is treated the same way there.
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
            object[] arr;
            // DBNull input becomes { "" }, the same as in AS_DataRequest; any other value must be
            // an object[].
            if (pDataIN is DBNull)
            {
                arr = new object[1] { "" };
            }
            else
            {
                arr = (object[])pDataIN;
            }

            try
            {
                object[] obj;
                int sol = com.Generic(arr, out obj);
                pDataOUT = obj;
                return sol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic never reconnects. A lost connection is reported with the fixed Message,
                // the same as a timeout, and com is left in place until Set_Appserver or another
                // method's retry replaces it.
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
                // This method and the next four join the type name and the text with two spaces,
                // for example "System.TimeoutException" plus two spaces plus Message, and none of
                // them reconnect.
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
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] obj;
                // The input is cast inside the try, so a non-array pArrPrograma arrives as a
                // COMException naming InvalidCastException. The server's array is handed back as
                // the Variant pDataOUT.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out obj);
                pDataOUT = obj;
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
                // The cast is inside the try here as well, and the service's integer is returned
                // unchanged.
                return com.GenerarRMT((object[])pDataIN);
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
                // Nothing is returned, so success means only that the call completed without
                // raising an exception.
                com.AsignaEmpresa((object[])pDataIN);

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

        /// <summary>
        /// Retries once after re-login on a lost connection, resending the original pDataIN; arr
        /// cannot be reused because the first call's out parameter may already have replaced it.
        /// A timeout logs in again but is not retried, since the server may already have run the
        /// statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arr;
            int solu;
            try
            {
                arr = (object[])pDataIN;
                solu = com.EjecutarSQL(arr, out arr, out pStError);
                pDataOUT = arr;
                return solu;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                solu = com.EjecutarSQL((object[])pDataIN, out arr, out pStError);
                pDataOUT = arr;
                return solu;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // This catch-all uses two spaces between the type name and the message, unlike the
                // timeout branch above.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region Implementacion Discovery

        /// <summary>
        /// Saves the endpoint values so InicializaServer can rebuild the same channel later; each
        /// call aborts the previous channel before replacing com.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The first call finds com null and only creates the channel. Later calls abort the
            // old channel at once, which also works when it is faulted, where Close would throw.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The channel from ServiceWrapper is stored as the contract type and later cast to
            // IClientChannel by Dispose and by this method, so it must implement both.
            com = new ServiceWrapper<IKSlElegiWCF>(pStServidor, pStPuerto).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted channel throws;
                // otherwise Close ends the channel gracefully.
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


        #endregion
    }
}
