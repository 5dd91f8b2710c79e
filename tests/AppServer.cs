/*
 * Test fixture shared by the test classes: it finds the server executable from assembly metadata,
 * starts it under Mono and waits for its first output line. Stop and Start can be called again on
 * the same port, and Login gives a gateway that is already logged in.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ServiceClient;
using Xunit;

/// <summary>Runs the stand-in application server (stubs/AppServer) under Mono on a free loopback port.</summary>
public sealed class AppServer : IDisposable
{
    /// <summary>
    /// The executable's path is read from the assembly's metadata under the key "AppServer"; Single
    /// throws unless there is exactly one such entry.
    /// </summary>
    static readonly string Exe = typeof(AppServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .Single(a => a.Key == "AppServer").Value;

    public readonly string Host;
    Process process;

    public AppServer()
    {
        // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
        // that the server process can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Host = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Start();
    }

    public void Start()
    {
        process = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" " + Host + " Gateway") { RedirectStandardOutput = true });
        // Start blocks until the server prints its first line. The stub prints "AppServer
        // listening on ..." only after host.Open, so a null line (the process ended) or any other
        // text counts as a failed start.
        string line = process.StandardOutput.ReadLine();
        if (line == null || !line.Contains("listening"))
            throw new InvalidOperationException("The AppServer did not start: " + line);
    }

    public void Stop()
    {
        // Killing the process drops its in-memory database, so the next Start begins again from
        // seed.sql.
        process.Kill();
        process.WaitForExit();
    }

    /// <summary>A gateway as a COM host sets it up: pointed at this server and logged in.</summary>
    public ServiceGateway Login()
    {
        var gateway = new ServiceGateway();
        gateway.Set_Appserver(Host, "Gateway");
        // If this login fails, the test using it fails here.
        Assert.Equal(0, gateway.ProgramLogin(new object[] { "admin", "secret" }, out _, out string error));
        return gateway;
    }

    public void Dispose() => Stop();
}
