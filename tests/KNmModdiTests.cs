using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using AppServer;
using KNmModdiBD;
using Xunit;

public class KNmModdiTests : IDisposable
{
    int puerto;
    ServiceHost host;
    KNmModdi cliente = new KNmModdi();

    public KNmModdiTests()
    {
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        host = AppServerStandIn.Abrir(puerto);
        cliente.Set_Appserver("localhost", puerto.ToString());
    }

    public void Dispose()
    {
        cliente.Dispose();
        // Abort tears the host down at once instead of waiting for open sessions to close.
        host.Abort();
    }

    int Login(string usuario, string clave, out object salida, out string error)
    {
        return cliente.ProgramLogin(new object[] { usuario, clave }, out salida, out error);
    }

    void Login()
    {
        object salida;
        string error;
        Assert.Equal(0, Login("ana", "secreta", out salida, out error));
    }

    [Fact]
    public void CallWithoutSetAppserverIsCOMException()
    {
        Assert.Throws<COMException>(() => new KNmModdi().BuscarFechaServidor());
    }

    [Fact]
    public void ProgramLogin()
    {
        object salida;
        string error;
        Assert.Equal(0, Login("ana", "secreta", out salida, out error));
        Assert.Equal(new object[] { "ana" }, salida);
        Assert.Equal(1, Login("ana", "", out salida, out error));
        Assert.Equal("Usuario o clave vacios", error);
    }

    [Fact]
    public void ApplyUpdatesThenGetRecords()
    {
        Login();
        object owner = null, parametros = DBNull.Value;
        int errores, registros;
        Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, -1, out errores, ref owner));
        Assert.Equal(0, errores);
        Assert.Equal(new byte[] { 1, 2, 3 }, cliente.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner));
        // RecsOut is the length of the stored array, here the 3 bytes written above.
        Assert.Equal(3, registros);
        Assert.Equal("", parametros);
    }

    [Fact]
    public void GetProviderNames()
    {
        Login();
        object owner = null;
        int errores;
        cliente.AS_ApplyUpdates("pedidos", new byte[] { 9 }, -1, out errores, ref owner);
        // Contains rather than Equal, because packets stored by other tests stay in the static
        // dictionary.
        Assert.Contains("pedidos", ((string)cliente.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void GetParams()
    {
        Login();
        object owner = null;
        int errores;
        cliente.AS_ApplyUpdates("facturas", new byte[] { 4, 5 }, -1, out errores, ref owner);
        Assert.Equal(new byte[] { 4, 5 }, cliente.AS_GetParams("facturas", ref owner));
        Assert.Equal("facturas", owner);
    }

    [Fact]
    public void RowRequest()
    {
        Login();
        object owner = null;
        Assert.Equal("fila 7", cliente.AS_RowRequest("clientes", "fila 7", 2, ref owner));
        Assert.Equal(2, owner);
    }

    [Fact]
    public void DataRequest()
    {
        Login();
        Assert.Equal("clientes:a,b", cliente.AS_DataRequest("clientes", new object[] { "a", "b" }));
        Assert.Equal("clientes:", cliente.AS_DataRequest("clientes", DBNull.Value));
    }

    [Fact]
    public void Execute()
    {
        Login();
        object parametros = "", owner = null;
        cliente.AS_Execute("clientes", "depurar", ref parametros, ref owner);
        Assert.Equal("clientes:depurar", parametros);
    }

    [Fact]
    public void Generic()
    {
        Login();
        object salida;
        Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out salida));
        Assert.Equal(new object[] { "a", 1 }, salida);
        Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "" }, salida);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        Login();
        DateTime antes = DateTime.Now;
        Assert.InRange(cliente.BuscarFechaServidor(), antes, DateTime.Now);
    }

    [Fact]
    public void ActualizarSalidas()
    {
        Login();
        cliente.ActualizarSalidas("NM0042");
        // Salidas is static and shared by all tests, hence Contains.
        Assert.Contains("NM0042", AppServerStandIn.Salidas);
    }

    [Fact]
    public void AsignaEmpresaThenBuscarPathProgramaArreglo()
    {
        Login();
        object salida;
        cliente.AsignaEmpresa(new object[] { "EMP01" });
        cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "cartera" }, "", "A", "ana", out salida);
        Assert.Equal(new object[] { "EMP01/nomina", "EMP01/cartera" }, salida);
    }

    [Fact]
    public void GenerarRMT()
    {
        Login();
        Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQL()
    {
        Login();
        object salida;
        string error;
        Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
        // This session never called AsignaEmpresa, so the company is null and adds nothing between
        // the @ and the colon.
        Assert.Equal(new object[] { "ana@: select 1" }, salida);
    }

    [Fact]
    public void ServerFaultReachesCallerAsCOMException()
    {
        object salida;
        COMException e = Assert.Throws<COMException>(() => cliente.Generic(new object[0], out salida));
        Assert.Equal("Sesion sin ingreso: llame primero a ProgramLogin", e.Message);
    }

    void Reabrir(IEndpointBehavior comportamiento = null)
    {
        // The new host starts new per-session instances with no user, while the static packets
        // survive.
        host.Abort();
        host = AppServerStandIn.Abrir(puerto, comportamiento);
    }

    [Fact]
    public void RetriedCallsReconnectAndReplayLogin()
    {
        Login();
        object owner = null, parametros = DBNull.Value;
        int n;
        cliente.AS_ApplyUpdates("reconexion", new byte[] { 7 }, -1, out n, ref owner);
        Reabrir();
        // Reading the packet back requires the client to reconnect and log in again before
        // retrying, since a session without a login faults.
        Assert.Equal(new byte[] { 7 }, cliente.AS_GetRecords("reconexion", -1, out n, 0, "", ref parametros, ref owner));
    }

    /// <summary>
    /// Records each request's operation and drops the connection instead of sending the reply
    /// while Cortar is set, as when a call runs on the server and its reply is lost.
    /// </summary>
    class RespuestaPerdida : IDispatchMessageInspector, IEndpointBehavior
    {
        public List<string> Operaciones = new List<string>();
        /// <summary>
        /// This is a one-shot flag: BeforeSendReply clears it, so only the next reply is dropped.
        /// </summary>
        public bool Cortar;

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // The action ends with the operation name, so an action ending in /EjecutarSQL records
            // EjecutarSQL.
            Operaciones.Add(request.Headers.Action.Substring(request.Headers.Action.LastIndexOf('/') + 1));
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (Cortar)
            {
                Cortar = false;
                OperationContext.Current.Channel.Abort();
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Adding itself as a dispatch inspector makes the two hooks above run for this
            // endpoint; the remaining members do nothing.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    [Fact]
    public void WritesWhoseReplyIsLostAreNotSentAgain()
    {
        RespuestaPerdida corte = new RespuestaPerdida();
        Reabrir(corte);
        // Mono's channel connects when created, so the one from the constructor is tied to the old host.
        cliente.Set_Appserver("localhost", puerto.ToString());
        Login();
        object owner = null, salida;
        int errores;
        string error;
        corte.Cortar = true;
        Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("clientes", new byte[] { 1 }, -1, out errores, ref owner));
        corte.Cortar = true;
        Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "update t set a = 1" }, out salida, out error));
        // Each lost reply is followed by a replayed ProgramLogin but no second AS_ApplyUpdates or
        // EjecutarSQL, so each write ran once.
        Assert.Equal(new[] { "ProgramLogin", "AS_ApplyUpdates", "ProgramLogin", "EjecutarSQL", "ProgramLogin" }, corte.Operaciones);
        Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
    }

    [Fact]
    public void ReplayedLoginThatFailsIsCOMException()
    {
        object salida, owner = null, parametros = DBNull.Value;
        string error;
        int n;
        Assert.Equal(1, Login("ana", "", out salida, out error));
        Reabrir();
        COMException e = Assert.Throws<COMException>(() => cliente.AS_GetRecords("clientes", -1, out n, 0, "", ref parametros, ref owner));
        Assert.Equal("Usuario o clave vacios", e.Message);
    }

    [Fact]
    public void GenericAfterDroppedHostReportsInactivity()
    {
        Login();
        Reabrir();
        object salida;
        COMException e = Assert.Throws<COMException>(() => cliente.Generic(new object[0], out salida));
        // Unlike AS_GetRecords, Generic on a dropped session is expected to end in this inactivity
        // message instead of reconnecting.
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
    }

    [Fact]
    public void ProgramLoginOnDroppedHostReturnsConnectionError()
    {
        Login();
        host.Abort();
        object salida;
        string error;
        // With no host listening, ProgramLogin returns 1, sets salida to 0 and fills the error
        // text instead of throwing.
        Assert.Equal(1, Login("ana", "secreta", out salida, out error));
        Assert.Equal(0, salida);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void CallAfterDisposeIsCOMException()
    {
        Login();
        cliente.Dispose();
        Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
    }
}
