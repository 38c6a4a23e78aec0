/*
 * Exposes to COM a class that forwards both the Midas.IAppServer provider calls and the IKNmItalt
 * calls to a session-based WCF channel, turning the exceptions it catches into COMException.
 * Set_Appserver creates the channel and must run before any other call, and ProgramLogin saves the
 * login input. Those saved addresses and login input are the shared state that InicializaServer
 * replays to rebuild the channel after a communication failure or timeout. After reconnecting,
 * some methods repeat the call once, some throw, and the rest never reconnect and only throw.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmItaltBD.ServiceReference;

namespace KNmItaltBD
{
    /// <summary>
    /// One instance owns one channel at a time in com; AutoDual exposes the public members through
    /// a dual class interface, so both late-bound and early-bound COM clients can call them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("076873E3-5F0C-4656-9242-BAB1098A8D25")]
    [ProgId("KNmItaltBD.KNmItalt")]
    public class KNmItalt : IKNmItalt, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; each forwarding method calls it inside its try block, so
        /// an earlier call fails with a NullReferenceException that the general catch reports as a
        /// COMException.
        /// </summary>
        private IKNmItaltWCF com;
        /// <summary>
        /// Text appended after the exception's type name when a communication failure or timeout is
        /// reported; the AS_ methods and Generic join the two directly, while most IKNmItalt
        /// methods put two spaces between them.
        /// </summary>
        private readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        // Datos para reinicializar el cliente
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the repeated login in InicializaServer; only g_Txterror is read
        /// afterwards, as the text of the error thrown when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Address values from the last Set_Appserver call, passed again when InicializaServer
        /// rebuilds the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;


        /// <summary>
        /// Replaces the channel and logs in again with the saved login input; if ProgramLogin was
        /// never called, g_data_in is null and null is what gets sent. It runs inside catch blocks,
        /// so its own COMException replaces the error being handled.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin returning 1 counts as a failed re-login, and the server text goes out
            // as the COM error; a transport failure also returns 1, with the transport message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Left empty because COM creates instances through the ProgId with a parameterless
        /// constructor; the channel comes later from Set_Appserver.
        /// </summary>
        public KNmItalt()
        {
        }

        /// <summary>
        /// On a communication failure or a timeout it reconnects and logs in again, but does not
        /// resend the delta, which the server may already have applied.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an empty one, so the caller can test for Null.
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (FaultException ex)
            {
                // Service faults carry the server's own message, passed on without the exception
                // type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The reconnect readies the channel for the caller's next call; the error still
                // goes out, so the caller learns that this update was not confirmed.
                InicializaServer();

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// It retries once after reconnecting on a communication failure or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of a null command text.
            if (CommandText == null)
                CommandText = "";

            // A Null variant becomes an empty string, which the next step wraps, so the service
            // receives the one-element array {""}.
            if (Params is System.DBNull)
                Params = "";

            object[] var = null;
            // The contract takes an array, so a scalar is wrapped: Params = 5 becomes {5}, while
            // an array passes through unchanged.
            if (Params is object[])
                var = (object[])Params;
            else
            {
                var = new object[1];
                var[0] = Params;
            }

            object result;
            try
            {
                // var goes by reference, but what the service writes back into it is never copied
                // to Params, which is reset to an empty string after each successful call.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref var, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch, so an exception it raises leaves the method as
                // thrown, without COMException wrapping; a failed re-login throws
                // InicializaServer's COMException before the retry is reached.
                InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref var, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts also reconnect and retry here, unlike in AS_DataRequest,
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest.
                InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref var, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] var = null;
            // This cast sits outside the try block, so a Data that is neither Null nor an array
            // raises InvalidCastException straight to the caller; a Null becomes {""}.
            if (!(Data is System.DBNull))
                var = (object[])Data;
            else
            {
                var = new object[1];
                var[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, var);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure reconnects and retries once; a timeout goes
                // straight to an error.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, var);
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on the fresh channel; a failure of that retry leaves this method
                // without being converted to a COMException.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnecting; OwnerData is passed by reference again on
                // the second call.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnecting, sending the same Row and RequestType
                // again.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other AS_ methods, a communication failure neither reconnects nor
                // adds the type name; only its message goes out.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region IKNmItalt Members
        /// <summary>
        /// Saves the address pair for later reconnects and replaces the channel, aborting the
        /// previous one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept; the wrapper object itself is not stored.
            com = new KactusDiscovery.ServiceWrapper<IKNmItaltWCF>(valueA, valueB).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so a later reconnect replays this input even when this
                // login fails.
                g_data_in = p_data_in;
                // The cast is inside the try, so non-array input comes back as a COMException
                // carrying only the cast message.
                object[] var = (object[])p_data_in;
                object[] var1 = null;
                int retorno = com.ProgramLogin(var, out var1, out p_txtError);
                p_data_out = var1;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message); // Constantes fault contract
            }
            catch (CommunicationException ex)
            {
                // Whenever 1 comes back from a transport failure, p_data_out holds a boxed 0, not
                // an array.
                p_data_out = 0;
                p_txtError = ex.Message;// El Server timeout
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;// El Client timeout
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] var;

            try
            {
                // A Null variant becomes {""}, since the contract needs an array; any other
                // non-array input fails the cast and returns as a COMException headed
                // System.InvalidCastException.
                if (pDataIN is System.DBNull)
                {
                    var = new object[1];
                    var[0] = "";
                }
                else
                    var = (object[])pDataIN;

                object[] var1;
                int retorno = com.Generic(var, out var1);
                pDataOUT = var1;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect here: the caller gets the error and the channel is left as it is.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts only produce the error text, with two spaces
                // after the type name; nothing reconnects.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                // Only pArrPrograma is cast; a Null variant fails this cast, unlike in Generic,
                // and becomes a COMException.
                object[] var = (object[])pArrPrograma;
                object[] var1;
                com.BuscarPathProgramaArreglo(var, pStParams, pStTipUsua, pStCodUsua, out var1);

                // pDataOUT is set only when the call returns; every failure path throws instead.
                pDataOUT = var1;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                // A Null variant fails this cast as well; the returned integer comes straight from
                // the service with no local check.
                object[] var = (object[])pDataIN;
                return com.GenerarRMT(var);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                // Nothing comes back; success is known only from the absence of an exception.
                object[] var = (object[])pDataIN;
                com.AsignaEmpresa(var);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure or a timeout reconnects and logs in again, but does not send the
        /// statement again, since the server may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT,  out string pStError)
        {
            try
            {
                // A Null variant fails this cast and is reported as InvalidCastException inside a
                // COMException, as in GenerarRMT.
                object[] var = (object[])pDataIN;
                object[] var1;
                int retorno = com.EjecutarSQL(var, out var1, out pStError);
                pDataOUT = var1;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the re-login fails, InicializaServer's COMException with the login error
                // replaces this one, so the caller sees the server's login text instead of
                // Message.
                InicializaServer();

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel normally unless it is faulted, because Close on a faulted WCF channel
        /// throws; com keeps the closed channel, so later calls fail until Set_Appserver replaces
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
