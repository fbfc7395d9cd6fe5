/*
 * Exposes a COM class with a fixed ProgId that passes every call of its COM interface and of
 * Midas.IAppServer on to a session-bound WCF channel, turning COM variants into the object arrays
 * the service contract expects. Set_Appserver must run first: it records the server and service
 * and builds the channel held in com. ProgramLogin stores its input, so InicializaServer can
 * rebuild the channel and log in again with that input. Some calls go through that rebuild on a
 * communication or timeout failure and then repeat the call once. The others, and every service
 * fault, reach the caller as a COMException. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using System;
using System.Linq;
using KNmRanckBD;
using KactusDiscovery;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRanckBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FEC45FEA-0547-466A-B8CE-FB8795C67DA6")]
    [ProgId("KNmRanckBD.KNmRanck")]
    public class KNmRanck : IKNmRanck, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. It is null until Set_Appserver runs and is replaced each
        /// time it runs, so a rebuild after a failure swaps it under every later call.
        /// </summary>
        ServiceReference.IKNmRanckWCF com;

        /// <summary>
        /// Input of the most recent ProgramLogin, kept so InicializaServer can replay the same
        /// login after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text, which InicializaServer reads to
        /// decide whether to raise.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Server and service last passed to Set_Appserver, reused when the channel is rebuilt.
        /// </summary>
        string g_servidor = null;
        string g_servicio = null;

        /// <summary>
        /// Text placed after the exception type name in the COMException raised for communication
        /// or timeout failures that are not retried.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        #region Miembros de IAppServer

        /// <summary>
        /// Passes the call to the service. On a communication or timeout failure it rebuilds the
        /// channel, logs in again and repeats the call once. The repeat sits inside the catch, so
        /// any exception it raises reaches the caller unconverted.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null result is returned as DBNull.Value, which COM receives as a null
                    // variant rather than an empty one.
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch has to stay
                // ahead of that one. Below it, service faults would start a reconnect instead of
                // raising their message.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If InicializaServer raises, the call is not repeated and its COMException goes
                // to the caller.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts take the same rebuild-and-repeat path here, while AS_DataRequest,
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest report inactivity instead.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose message is the full type name
                // followed directly by the exception message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before sending them: a null CommandText becomes an empty
        /// string, and Params is always sent as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced first, so the wrapping below sends [""] rather than a DBNull
            // element. For example, Params = DBNull gives arrParams = [""], Params = 7 gives [7],
            // and an object[] is passed as is.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params goes back to the caller as an empty string, so nothing the service wrote
                // into arrParams is returned through it.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Communication and timeout failures both rebuild and repeat once, reusing the
                // arrParams already normalised above.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends Data as an object array. A communication failure is retried once after a rebuild,
        /// while a timeout is raised with the inactivity text and not retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // DBNull is sent as [""]. The cast sits outside the try, so a Data that is neither
            // DBNull nor an object[] raises InvalidCastException directly instead of a
            // COMException.
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one rebuild and repeat on a communication failure, and
        /// the inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same retry pattern as AS_DataRequest, forwarding OwnerData by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed on as received, without the array normalisation applied to Data and
        /// Params.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, a communication failure here is not retried. It is
        /// raised with its own message, and a timeout is raised with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region COM

        /// <summary>
        /// Rebuilds the channel and repeats the last login. A login result of 1 is raised with the
        /// server's error text, and so is a re-login that could not reach the server (the login
        /// below returns it as 0 with 0 as its data), so the call is not retried without a session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_servidor, this.g_servicio);

            // ProgramLogin writes the stored input back unchanged, so every rebuild replays the
            // input of the last login the client made.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);

        }
        /// <summary>
        /// Must run before any other member. Until then com is null, and calls end in a
        /// COMException raised for a NullReferenceException.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;

            // The previous channel is aborted, so its session and socket are released at once.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The wrapper's Channel is used both as the service contract and as an IClientChannel,
            // which the cast above and Dispose both rely on.
            com = new ServiceWrapper<ServiceReference.IKNmRanckWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion
        #region Metodos propios
        #region ProgramLogin

        /// <summary>
        /// Records the input before the cast, so even a login that then fails leaves it for
        /// InicializaServer to replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;
                // p_data_in must be an object array. Anything else ends in a COMException from the
                // general catch.
                object[] datain = (object[])p_data_in;
                object[] dataout;
                // The contract takes typed arrays, so the variant is passed as object[] and the
                // typed output is copied back into the object out parameter.
                int result = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures are not raised here. The method returns 0,
                // sets the data to a boxed 0 and sets the error text to the exception message.
                p_data_out = 0;
                p_txtError = ex.Message;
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
                throw new COMException(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Sends an argument array, with DBNull sent as [""]. No failure is retried here:
        /// communication and timeout errors both raise the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //Parametros   -- ingresar como arreglo los parametros Model.Programas.EnmOperacion.Select, operacion,...
            object[] datain;
            if (pDataIN is DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
            {
                // This cast is outside the try, so a value that is neither DBNull nor an object[]
                // raises InvalidCastException unconverted.
                datain = (object[])pDataIN;
            }

            object[] dataout;
            try
            {
                int result = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Neither this method nor the four after it retries. Their COMException messages put two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try, so an argument that is not an array is reported
                // through the general catch along with its type name.
                object[] pArrPro = (object[])pArrPrograma;
                object[] arreglo;
                com.BuscarPathProgramaArreglo(pArrPro, pStParams, pStTipUsua, pStCodUsua, out arreglo);
                pDataOUT = arreglo;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //Asigna Programas a usar la empresa
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, communication and timeout failures rebuild and log in again before
        /// repeating the call once. Each repeat casts pDataIN again, because the first datain is
        /// scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                object[] dataout;
                int result = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] datain = (object[])pDataIN;
                object[] dataout;
                int result = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] datain = (object[])pDataIN;
                object[] dataout;
                int result = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// A faulted channel is aborted rather than closed, since Close on a faulted WCF channel
        /// throws. The early return keeps the two branches exclusive.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }
    }

}
