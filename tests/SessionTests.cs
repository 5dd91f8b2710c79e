using System;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Each test stops its own stand-in, so that the tests beside it are not disturbed.</summary>
public class SessionTests
{
    [Fact]
    public void AfterARestartCallsLogInAgainAndRetryButExecuteDoesNot()
    {
        using var server = new AppServer();
        var gateway = server.Login();
        server.Stop();
        server.Start();
        Assert.Contains("employees", (object[])gateway.AS_GetProviderNames());

        server.Stop();
        server.Start();
        object parameters = null, owner = null;
        Assert.Throws<COMException>(() => gateway.AS_Execute("employees", "DELETE FROM employees", ref parameters, ref owner));
        Assert.Equal(3, gateway.AS_DataRequest("employees", DBNull.Value));
    }

    [Fact]
    public void DisposeAfterTheSessionFaulted()
    {
        using var server = new AppServer();
        var gateway = server.Login();
        server.Stop();
        Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        gateway.Dispose();
    }
}
