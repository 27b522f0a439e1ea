/*
 * Wraps a WCF session contract in a COM-visible class. Each public method unpacks COM variants
 * into object arrays, forwards the call over the channel held in com, and turns failures into
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin next, because
 * both record the server, service and login data that InicializaServer replays to open a fresh
 * channel and log in again. Every AS_ method except AS_Execute, and also EjecutarSQL, reconnects
 * and retries once on a CommunicationException. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL do
 * the same on a timeout. Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using KNmQuatanixBD.ServiceReference;
using KactusDiscovery;

namespace KNmQuatanixBD
{
    /// <summary>
    /// El evento timeout, pasa cuando el componente realizo la primera conexión con el webconfig y funciona correctamente, pero al cabo de un momente no funciona luego si actualizamos la aplicacion (F5) vuelve a funcionar, esto ocurre porque el  componente quedo con la referencia del webconfig del servidor y el servidor la cerro por timeout, se recomendo realizar un autoajuste en casos cuando ocurre el timeout
    /// </summary>
    [Guid("8C1AC14D-9626-447A-AE1D-2470E5E8894F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmQuatanixBD.KNmQuatanix")]
    [ComVisible(true)]
    public class KNmQuatanix : IKNmQuatanix, IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel built by Set_Appserver and replaced on each reconnect; every call goes
        /// through it. Before Set_Appserver it is null, so a call ends in the general catch as a
        /// COMException.
        /// </summary>
        private IAppServerWcfContract com;
        /// <summary>
        /// Forwards a delta to the service and returns its result. A null result is turned into
        /// DBNull.Value, so the COM caller receives DBNull rather than null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                    ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (System.ServiceModel.FaultException exception)
            {
                // A fault reported by the service is passed on with its message alone and is not
                // retried. This catch must stay above CommunicationException, because
                // FaultException derives from it.
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The channel is treated as lost. InicializaServer rebuilds it and logs in again
                // with the stored data, then the same call is made once more. An exception in this
                // second attempt is not handled by the catch clauses that follow, so it leaves the
                // method unwrapped.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication failure.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                               ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any other error, such as an invalid cast, becomes a COMException whose text is
                // the exception's type name joined directly to its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalizes the COM inputs before forwarding. A null CommandText becomes empty, and
        /// Params always reaches the service as an object array, either as given or wrapped in a
        /// one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params is first replaced by an empty string so that it gets wrapped below.
            // For example, DBNull yields new object[] { "" }, and a scalar 5 yields new object[] {
            // 5 }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] Param;
            if ((Params is object[]) && !(Params is DBNull))
            {
                Param = (object[])Params;
            }
            else
            {
                Param = new object[1];
                Param[0] = Params;
            }
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                                ref Param, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so whatever the
                // service writes back into Param is not returned through the ref argument.
                Params = "";
                return result;

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                               ref Param, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                            ref Param, ref OwnerData);
                Params = "";
                return result;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Any non-DBNull Data is cast straight to object[]. The cast sits outside the try, so a
        /// non-array value escapes as InvalidCastException rather than COMException. DBNull becomes
        /// a one-element array holding an empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Dat;
            if (!(Data is DBNull))
            { Dat = (object[])Data; }
            else
            {
                Dat = new object[1];
                Dat[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, Dat);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, Dat);
            }
            catch (TimeoutException ex)
            {
                // Unlike a communication failure, a timeout here is not retried: the caller gets
                // the type name followed by the inactivity message.
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the provider names from the service, with the same single reconnect after a
        /// communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
                // OwnerData is passed by reference, so the value the service writes back replaces
                // the caller's.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Forwards a row request unchanged. Row goes to the service as received, without the
        /// DBNull or array handling used by AS_GetRecords and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// The only AS_ method without a reconnect: a communication failure is passed on as a
        /// COMException carrying its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Last values passed to ProgramLogin and Set_Appserver, kept so InicializaServer can
        /// replay them. g_data_out and g_Txterror receive the outputs of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;
        string g_servidor, g_servicio;

        public KNmQuatanix()
        {
        }

        /// <summary>
        /// Appended after the exception type name when a lost channel or a timeout is reported
        /// instead of retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Replays the last Set_Appserver and ProgramLogin calls with the stored values to get a
        /// fresh, logged-in channel. A login result of 1 is raised as a COMException with the
        /// returned error text. ProgramLogin returns 0 on communication and timeout errors, so such
        /// failures during the replay do not throw here, and the caller goes on to its retry.
        /// </summary>
        private void InicializaServer()
        {
                Set_Appserver(g_servidor, g_servicio);

                if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                {
                    throw new COMException(g_Txterror);
                }
        }

        /// <summary>
        /// Stores the server and service values for later reconnects, then builds a new channel
        /// from them and assigns it to com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {            
            g_servidor = valueA;
            g_servicio = valueB;

                var factory = new ServiceWrapper<IAppServerWcfContract>(valueA, valueB);
                com = factory.Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves the login input before casting it, so InicializaServer can repeat the same login.
        /// The array outputs pass straight through to the COM caller.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;
                Object[] pDataIN = (Object[])p_data_in;
                Object[] pDataOUT;
                int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // A lost channel or a timeout does not throw here. p_data_out becomes the boxed
                // integer 0, the message goes to p_txtError, and the method returns 0.
                p_data_out = 0;                
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;                
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other errors, including a p_data_in that is not an object array, become a
                // COMException with only the message, without the type name used elsewhere.
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. Any other value
        /// must already be an object array, and that cast happens before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Datain;
            if (pDataIN is System.DBNull)
            {
                Datain = new object[1];
                Datain[0] = "";
            }
            else
            {
                Datain = (object[])pDataIN;
            }
            try
            {
                object[] pData;
                int result = com.Generic(Datain, out pData);

                pDataOUT = pData;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // No reconnect here: a lost channel is reported with the inactivity message, just
                // as a timeout is.
                throw new COMException(exception.GetType().FullName + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Returns the service's date and time. Every failure becomes a COMException, with two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the program code to the service; failures are reported without a reconnect, in the
        /// same way as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Casts the program array, forwards it with the three strings, and returns the service's
        /// array through pDataOUT. There is no retry on failure.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrProg = (object[])pArrPrograma;
                object[] pData;

                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out pData);

                pDataOUT = pData;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result for the given array, without reconnecting on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataI = (object[])pDataIN;
                return com.GenerarRMT(pDataI);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the data array and returns nothing. Failures produce the same COMException texts
        /// as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataI = (object[])pDataIN;

                com.AsignaEmpresa(pDataI);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The only method outside the AS_ group that reconnects and retries once, on both
        /// communication failures and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataDentro = (object[])pDataIN;
                object[] pDataFuera;

                int result = com.EjecutarSQL(pDataDentro, out pDataFuera, out pStError);

                pDataOUT = pDataFuera;
                return result;

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The input is cast again because the locals from the try block are out of scope
                // here. A failure of this retry is not caught by the clauses below.
                object[] pDataDentro = (object[])pDataIN;
                object[] pDataFuera;

                int result = this.com.EjecutarSQL(pDataDentro, out pDataFuera, out pStError);

                pDataOUT = pDataFuera;
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] pDataDentro = (object[])pDataIN;
                object[] pDataFuera;

                int result = this.com.EjecutarSQL(pDataDentro, out pDataFuera, out pStError);

                pDataOUT = pDataFuera;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Unlike EjecutarSQL, there is no reconnect. Communication failures and timeouts return 0,
        /// with the boxed integer 0 in pDataOut and the message in pStError.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataDentro = (object[])pDataIn;
                object[] pDataFuera;

                int result = com.Procesar(pDataDentro, out pDataFuera, out pStError);

                pDataOut = pDataFuera;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                pDataOut = 0;
                pStError = exception.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Aborts the channel when it is Faulted and closes it otherwise, since Close on a faulted
        /// WCF channel throws. The cast assumes com is a WCF client channel. Nothing is done if
        /// Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
