/*
 * Exposes a remote WCF service to COM clients. Each service method forwards its arguments to the
 * channel held in com and turns most failures into COMException. Set_Appserver and ProgramLogin
 * keep their inputs in fields, so InicializaServer can rebuild the channel and log in again after
 * a lost connection. Loosely typed COM arguments are cast or wrapped into object[] before the
 * call, and a DBNull input becomes an array holding one empty string. Callers run Set_Appserver,
 * then ProgramLogin, before anything else; some methods reconnect and retry once on failure, while
 * others only report the inactivity notice.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmConvaBD
{
    /// <summary>
    /// AutoDual gives COM callers a dual class interface that covers the Midas.IAppServer AS_
    /// methods as well as IKNmConva.
    /// </summary>
    [Guid("C1C42EA7-D4AC-46F3-8042-32AC77888333"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [ProgId("KNmConvaBD.KNmConva")]
    public class KNmConva : IKNmConva, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// A channel failure triggers one reconnect and login, then a single retry; a failure during
        /// that retry is not caught here and reaches the caller as-is. A timeout reconnects without
        /// a retry and is reported with the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught first because it derives from CommunicationException, which
            // would otherwise swallow it and trigger a reconnect for a server-side error.
            try
            {
                object vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a database
                // null instead of null.
                return (vRetorno != null) ? vRetorno : System.DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Service faults pass on only their message, without the exception type name that
                // the later catches add.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (vRetorno != null) ? vRetorno : System.DBNull.Value;
            }
            catch (System.TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.Exception ex)
            {
                // The full type name is joined to the message with no separator, for example
                // "System.InvalidCastException" followed directly by its text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // CommandText is normalized so the service never receives a null command text.
            if (CommandText == null)
                CommandText = "";

            // A DBNull parameter set is first turned into an empty string, which the next step
            // wraps into a one-element array.
            if (Params is DBNull) Params = "";
            object[] vParamsA;
            // An object[] is sent as-is, and any single value is wrapped. For example, Params = 5
            // becomes { 5 }, and DBNull becomes { "" }.
            if (Params is object[] && !(Params is DBNull))
                vParamsA = (object[])Params;
            else
            {
                vParamsA = new object[1];
                vParamsA[0] = Params;
            }

            try
            {
                // The service takes Params as ref object[], so the local array is what goes over
                // the wire and may be changed by the server.
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                                                                      Options, CommandText, ref vParamsA, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string, so any
                // values the server wrote back into vParamsA are not returned.
                Params = "";
                return vRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry sits inside the catch block, so a second failure leaves the method
                // without being wrapped in a COMException.
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                                                                      Options, CommandText, ref vParamsA, ref OwnerData);
                Params = "";
                return vRetorno;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and resends the read request.
                InicializaServer();
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                                                                      Options, CommandText, ref vParamsA, ref OwnerData);
                Params = "";
                return vRetorno;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vDataA;

            // The cast runs before the try block. Data must be DBNull or an object[], otherwise
            // the InvalidCastException reaches the caller unwrapped.
            if (!(Data is DBNull))
                vDataA = (object[])Data;
            else
            {
                vDataA = new object[1];
                // A DBNull request is sent as a one-element array holding an empty string.
                vDataA[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vDataA);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and resends once. A timeout, by contrast, is reported without
                // reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vDataA);
            }
            catch (System.TimeoutException ex)
            {
                // The caller sees the exception type followed by the inactivity notice, not the
                // exception's own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the same pattern as AS_DataRequest: one reconnect and retry on channel
                // failure, and the inactivity notice on timeout.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // The OwnerData reference travels to the server and back, so the caller sees
                // whatever value the service returns in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as received, with no DBNull substitution or array wrapping.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData are passed by reference, so server changes flow back to the
                // caller.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A channel failure here is not retried. Only its message is reported, and the
                // connection is not rebuilt.
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Stays null until Set_Appserver runs, and is replaced on every Set_Appserver call,
        /// including those made by InicializaServer.
        /// </summary>
        private KNmConvaBD.ServiceReference.IKNmConvaWCF com;
        /// <summary>
        /// Holds the last input passed to ProgramLogin, which InicializaServer sends again to log
        /// back in.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror are written only as out targets of the re-login. The error
        /// text becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// These two fields keep the connection target so a reconnect reaches the same server and
        /// port.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;
        /// <summary>
        /// Appended after the exception type name in the timeout and channel-failure messages.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Builds no channel; Set_Appserver must run before any service call.
        /// </summary>
        public KNmConva()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then logs in again with the stored
        /// input. It must run only after Set_Appserver and ProgramLogin have each run once.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);

            // Only a return of 1 aborts the reconnect. ProgramLogin returns 0 on its own channel
            // failure or timeout, so in that case the caller goes on to retry on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }

        /// <summary>
        /// The two values are stored before the channel is built so InicializaServer can rebuild
        /// the same connection later. The previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            // Abort tears the old channel down at once and does not throw on a faulted channel,
            // where Close would.
            if (this.com != null)
                ((System.ServiceModel.IClientChannel)this.com).Abort();

            // Keeps only the channel proxy from the wrapper. Later code casts it to IClientChannel
            // to close or abort it.
            this.com = new ServiceWrapper<KNmConvaBD.ServiceReference.IKNmConvaWCF>(pStServidor, pStPuerto).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the input is kept for later re-logins even if this
                // call fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value raises InvalidCastException,
                // which the general catch turns into a COMException carrying only the message.
                object[] vDtA = (object[])p_data_in;
                // The same local array is both sent and overwritten by the server's output array.
                int vRetorno = com.ProgramLogin(vDtA, out vDtA, out p_txtError);
                p_data_out = vDtA;
                return vRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On a channel failure, p_data_out is a boxed 0 rather than an array, and the
                // error text carries the exception message.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDataIN;

            // A DBNull input is sent as { "" }. The cast for other values sits outside the try
            // block, so a non-array input raises an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                vDataIN = new object[1];
                vDataIN[0] = "";
            }
            else
                vDataIN = (object[])pDataIN;
            try
            {
                object[] vArrayDatos;
                int vRetorno = com.Generic(vDataIN, out vArrayDatos);
                pDataOUT = vArrayDatos;
                return vRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic never reconnects. Channel failures and timeouts both produce the
                // inactivity notice.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time, with no reconnect on any failure.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Unlike the methods above, this one and those below separate the exception type
                // and message text by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the code as-is and returns nothing, so success is known only by the
                // absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                object[] vDataIN = (object[])pArrPrograma;
                object[] vArrayDatos;

                com.BuscarPathProgramaArreglo(vDataIN, pStParams, pStTipUsua, pStCodUsua, out vArrayDatos);

                pDataOUT = vArrayDatos;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vArrayDatos = (object[])pDataIN;

                // The cast above is inside the try block, so bad input is wrapped like any other
                // error. The service's integer result is returned unchanged.
                return com.GenerarRMT(vArrayDatos);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The input must be an object[]. A wrong type is reported as a COMException with
                // the two-space separator.
                object[] vArrayDatos = (object[])pDataIN;

                com.AsignaEmpresa(vArrayDatos);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only method declared on IKNmConva that reconnects and retries, once, after a channel
        /// failure; the retry casts pDataIN again. A timeout reconnects without a retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast happens inside the try block, so an invalid input surfaces through the
                // general catch rather than the retry path.
                object[] vDataIN = (object[])pDataIN;
                object[] vDatos;
                int vRetorno = com.EjecutarSQL(vDataIN, out vDatos, out pStError);

                pDataOUT = vDatos;
                return vRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer throws its own COMException if the re-login returns 1, and then
                // the statement is not resent.
                InicializaServer();
                // The input is cast again because the local from the try block is out of scope in
                // the catch.
                object[] vDataIN = (object[])pDataIN;
                object[] vDatos;
                int vRetorno = com.EjecutarSQL(vDataIN, out vDatos, out pStError);
                pDataOUT = vDatos;
                return vRetorno;
            }
            catch (System.TimeoutException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }



        #region Dispose

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Dispose ends the channel but does not clear com.
            if (this.com != null)
            {
                System.ServiceModel.IClientChannel vCanal = (System.ServiceModel.IClientChannel)this.com;
                // A channel in the Faulted state throws on Close, so it is aborted instead. Any
                // other state gets a graceful Close.
                if (vCanal.State == System.ServiceModel.CommunicationState.Faulted)
                    vCanal.Abort();
                else
                    vCanal.Close();

            }
        }
        #endregion

    }
}
