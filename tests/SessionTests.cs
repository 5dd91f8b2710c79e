/*
 * Tests that restart their own server under an open gateway session. A restart empties the session
 * and reloads the seed data, which shows how the gateway reconnects.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Each test stops its own stand-in, so that the tests beside it are not disturbed.</summary>
public class SessionTests
{
    [Fact]
    public void AfterARestartReadsLogInAgainAndRetryButChangesAreNotSentAgain()
    {
        using var server = new AppServer();
        var gateway = server.Login();
        server.Stop();
        // The restart drops the server-side login, yet the read succeeds, so the gateway logs in
        // again and retries reads.
        server.Start();
        Assert.Contains("employees", (object[])gateway.AS_GetProviderNames());

        object parameters = null, owner = null;
        var rows = new object[] { new object[] { 10L, "Rosa", "Pasto" } };
        var changes = new Action[]
        {
            () => gateway.AS_Execute("employees", "DELETE FROM employees", ref parameters, ref owner),
            () => gateway.AS_ApplyUpdates("employees", rows, 0, out _, ref owner),
            () => gateway.EjecutarSQL(new object[] { "DELETE FROM employees" }, out _, out _),
        };
        foreach (var change in changes)
        {
            server.Stop();
            server.Start();
            Assert.Throws<COMException>(change);
            // Each restart reloads the seed's 3 employees. A resent DELETE would leave 0 rows and
            // a resent insert 4, so 3 shows the change was not sent again.
            Assert.Equal(3, gateway.AS_DataRequest("employees", DBNull.Value));
        }
    }

    [Fact]
    public void DisposeAfterTheSessionFaulted()
    {
        using var server = new AppServer();
        var gateway = server.Login();
        server.Stop();
        // The stopped server faults the session, and Dispose must still not throw afterwards.
        Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        gateway.Dispose();
    }
}
