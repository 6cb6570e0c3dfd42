using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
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
}
