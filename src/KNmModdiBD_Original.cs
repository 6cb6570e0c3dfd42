/*
 * Exposes a remote application service to COM clients: KNmModdi forwards each IAppServer
 * data-provider call and each IKNmModdi business call to a WCF channel of type IKNmModdiWCF, and
 * turns service errors into COMException. Set_Appserver must run first to create the channel and
 * record host and port. ProgramLogin records its input so that InicializaServer can later rebuild
 * the channel and log in again with the same data. After a CommunicationException, AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and retry once,
 * AS_ApplyUpdates and EjecutarSQL reconnect without retrying, and the rest only report the error.
 * Timeouts trigger a reconnect only in AS_ApplyUpdates, AS_GetRecords and EjecutarSQL.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using KNmModdiBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmModdiBD
{
    /// <summary>
    /// COM-facing contract for the business calls. The fixed GUID is the interface identity COM
    /// clients bind to, so changing it, or the member order and signatures, breaks early-bound
    /// clients that are already compiled.
    /// </summary>
    [Guid("05940302-108E-436C-8306-5E3FF7354949"), ComVisible(true)]
    public interface IKNmModdi
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual generates a class interface that exposes every public member, including the
    /// IAppServer methods, to both late- and early-bound COM clients, and the ProgId is the name
    /// used to create the object by name.
    /// </summary>
    [Guid("EA0BA0F9-6947-44B7-B7F3-1FE33E374C54"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmModdiBD.KNmModdi")]
    public class KNmModdi : IKNmModdi, IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a channel fails or times out. Some methods
        /// insert two spaces before it and some do not, so a timeout in Generic yields the type's
        /// full name immediately followed by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current WCF channel, null until Set_Appserver runs; a call made before then raises
        /// NullReferenceException inside the try, which the last handler turns into a COMException.
        /// </summary>
        IKNmModdiWCF com;
        /// <summary>
        /// Last login input given to ProgramLogin, replayed by InicializaServer on every reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login; only g_Txterror is read, as the
        /// COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Endpoint values saved by Set_Appserver so that InicializaServer can rebuild the channel
        /// with them.
        /// </summary>
        string g_host;
        string g_port;

        //IAppServer
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            Object r;

            try
            {
                r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a DBNull
                // variant instead of an empty reference.
                return r == null ? DBNull.Value : r;
            }
            catch (FaultException e)
            {
                // Server faults arrive as FaultException, which derives from
                // CommunicationException, so this handler must stay ahead of that one or every
                // service fault would trigger a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The updates may have been applied before the connection failed, so the delta is
                // not sent again; the session is reconnected for the next call.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                // A timeout is handled like a lost connection: reconnect, then report, without
                // resending the delta.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Object[] obj;
            // A null CommandText becomes empty and a DBNull Params becomes an empty string, which
            // the next step wraps. For example, Params = DBNull gives obj = { "" }, Params = 5
            // gives obj = { 5 }, and an existing object[] is passed unchanged.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            if (!(Params is object[]))
            {
                obj = new Object[1];
                obj[0] = Params;
            }
            else
            {
                obj = (Object[])Params;
            }
            Object x;
            try
            {
                x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // The caller's Params is reset to an empty string after the call; values the
                // service returns through obj are not copied back.
                Params = "";
                return x;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // One reconnect and one retry with the same arguments. If InicializaServer or the
                // retried call throws, that exception leaves this method without passing through
                // the handlers below.
                InicializaServer();
                x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return x;
            }
            catch (TimeoutException e)
            {
                // Timeouts get the same single reconnect and retry as lost connections.
                InicializaServer();
                x = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return x;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] obj;
            // Any non-DBNull Data is cast to object[] outside the try, so a non-array value raises
            // InvalidCastException straight to the caller; DBNull becomes { "" }.
            if (!(Data is DBNull))
                obj = (Object[])Data;
            else
            {
                obj = new Object[1];
                obj[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnects and retries once as in AS_GetRecords, while a timeout below is only
                // reported, with no reconnect.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, obj);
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

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // Single retry on the new channel; a second failure propagates as thrown, not as
                // COMException.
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

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // OwnerData is passed by reference again on the retry, so the caller sees whatever
                // the successful call wrote back.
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

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // Same single reconnect and retry; timeouts are not retried.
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

        public void AS_Execute(String ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                // Params and OwnerData are passed by reference, so values the service returns are
                // written straight back to the caller's variants.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the data reads, a dropped connection during Execute is not
                // retried, so a command is never sent twice by this method.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                // Timeouts are reported without reconnecting, so the next call reuses the same
                // channel.
                throw new COMException(e.GetType().FullName + Message);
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
                // The input is stored before the call so InicializaServer can replay it even if
                // this login fails; casting a non-array input throws InvalidCastException, which
                // the last handler reports as a COMException.
                g_data_in = p_data_in;
                int retValue;
                object[] pDataOUT;
                retValue = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection loss and timeout are reported in-band, with 1 as the result, the
                // boxed integer 0 as output and the exception text as the error, rather than as a
                // COMException.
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] objIN;
            // DBNull input becomes { "" }. Other values are cast outside the try, so a non-array
            // input raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                objIN = new Object[1];
                objIN[0] = "";
            }
            else
                objIN = (Object[])pDataIN;
            try
            {
                int retValue;
                object[] pDataOUTAux;
                retValue = com.Generic(objIN, out pDataOUTAux);
                pDataOUT = pDataOUTAux;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects; both kinds of failure are only reported with Message.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, the methods never reconnect and separate the type name from the
                // text with two spaces.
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

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pOut;
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException from the last handler; GenerarRMT, AsignaEmpresa and EjecutarSQL
                // cast the same way.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pOut);
                pDataOUT = pOut;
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

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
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

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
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

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            Object[] pOut;
            int retorno;

            try
            {
                retorno = com.EjecutarSQL((object[])pDataIN, out pOut, out pStError);
                pDataOUT = pOut;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The statement may have run before the connection failed, so it is not sent
                // again; the session is reconnected for the next call.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                // Timeouts are handled like a lost connection: reconnect, then report.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void InicializaServer()
        {
            // Needs Set_Appserver and ProgramLogin to have run earlier, since it reuses the host,
            // port and login input they saved.
            Set_Appserver(g_host, g_port);

            // This call goes through the public ProgramLogin, so a communication or timeout
            // failure here returns 1 with its text instead of throwing.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // A result of 1, whether returned by the server or produced by a lost connection,
                // becomes a COMException carrying the login's error text. That exception replaces
                // the error that led to the reconnect.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint values for later reconnects and replaces the channel. The previous
        /// channel is aborted first.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;

            // The old channel is aborted rather than closed, which neither waits on the service
            // nor throws on a faulted channel.
            if (com != null)
                ((IClientChannel)com).Abort();

            // Only the wrapper's Channel is kept. Other members cast it to IClientChannel, so it
            // must implement that interface.
            com = new ServiceWrapper<IKNmModdiWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted one is aborted; otherwise Close
                // ends the session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
