// Stand-in for the application server behind IKNmModdiWCF: a plain in-memory service that lets
// KNmModdi's own code run over net.tcp. It has no providers of its own and runs no SQL; every
// answer is computed from the request or from what earlier requests stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmModdiBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own text to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IKNmModdiWCF
    {
        /// <summary>
        /// Data packets by provider name, shared by all sessions so they outlive a dropped connection.
        /// </summary>
        static readonly Dictionary<string, object> Proveedores = new Dictionary<string, object>();
        /// <summary>
        /// Program codes sent to ActualizarSalidas, in order.
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();

        string usuario;
        string empresa;

        public static ServiceHost Abrir(int puerto, IEndpointBehavior comportamiento = null)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmModdiWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmModdiWCF");
            if (comportamiento != null)
                endpoint.EndpointBehaviors.Add(comportamiento);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("Sesion sin ingreso: llame primero a ProgramLogin");
        }

        static object Paquete(string ProviderName)
        {
            object paquete;
            lock (Proveedores)
                Proveedores.TryGetValue(ProviderName, out paquete);
            return paquete;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (Proveedores)
                Proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object paquete = Paquete(ProviderName);
            RecsOut = paquete is Array ? ((Array)paquete).Length : 0;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (Proveedores)
                return string.Join(",", Proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            OwnerData = ProviderName;
            return Paquete(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Params = ProviderName + ":" + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            lock (Salidas)
                Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "/" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = pDataIN.Select(s => (object)(usuario + "@" + empresa + ": " + s)).ToArray();
            pStError = "";
            return pDataIN.Length;
        }
    }
}
