/*
 * Checks how the gateway fails with no usable server: calls made before Set_Appserver, and calls
 * to a port where nothing listens.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using ServiceClient;
using Xunit;

public class NoServerTests
{
    [Fact]
    public void CallsBeforeSetAppserverComeBackAsComExceptions()
    {
        var gateway = new ServiceGateway();
        // Before Set_Appserver, even ProgramLogin throws a COMException.
        Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        Assert.Throws<COMException>(() => gateway.AS_GetProviderNames());
        Assert.Throws<COMException>(() => gateway.ProgramLogin(new object[] { "u", "p" }, out _, out _));
        gateway.Dispose();
    }

    [Fact]
    public void TransportErrorsBecomeTheInactivityTextOrALoginError()
    {
        // A free port is found and released, so nothing listens on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var gateway = new ServiceGateway();
        gateway.Set_Appserver("localhost:" + port, "Nowhere");
        // A failed connection at login does not throw: it returns 1, dataOut 0 and an error text
        // that names the port.
        Assert.Equal(1, gateway.ProgramLogin(new object[] { "u", "p" }, out object dataOut, out string txtError));
        Assert.Equal(0, dataOut);
        Assert.Contains(port.ToString(), txtError);

        // After that, other calls throw a COMException carrying the inactivity text.
        var error = Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
    }
}
