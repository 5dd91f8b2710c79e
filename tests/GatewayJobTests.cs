using System;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>
/// IClassFixture makes xUnit create one AppServer for the class and dispose it after the last test.
/// </summary>
public class GatewayJobTests : IClassFixture<AppServer>
{
    readonly AppServer server;

    public GatewayJobTests(AppServer server) => this.server = server;

    [Fact]
    public void LoginGivesTheUserBackOrTheError()
    {
        var gateway = new ServiceClient.ServiceGateway();
        gateway.Set_Appserver(server.Host, "Gateway");
        // A wrong password returns 1 with a non-empty error text instead of throwing. The same
        // gateway can then log in successfully.
        Assert.Equal(1, gateway.ProgramLogin(new object[] { "admin", "wrong" }, out _, out string error));
        Assert.NotEmpty(error);
        Assert.Equal(0, gateway.ProgramLogin(new object[] { "admin", "secret" }, out object user, out error));
        Assert.Equal(new object[] { "admin" }, user);
        gateway.Dispose();
    }

    [Fact]
    public void ProviderNamesAndRecords()
    {
        var gateway = server.Login();
        Assert.Contains("programs", (object[])gateway.AS_GetProviderNames());
        object parameters = DBNull.Value, owner = null;
        // A Count of -1 takes every row, and an empty CommandText selects the whole table, so
        // count 2 is the number of seeded programs.
        var records = (object[])gateway.AS_GetRecords("programs", -1, out int count, 0, "", ref parameters, ref owner);
        Assert.Equal(2, count);
        Assert.Equal(new object[] { "RH02", "C:\\Programas\\Personal.exe" }, records[1]);
        // The assertion holds that the gateway returns Params as an empty string.
        Assert.Equal("", parameters);
        // The stub counts the whole table (2 rows) only when the first data item is an empty
        // string; any other first item is used as a key.
        Assert.Equal(2, gateway.AS_DataRequest("programs", DBNull.Value));
        Assert.Equal(new object[] { "code", "path" }, gateway.AS_GetParams("programs", ref owner));
        // Rows are matched on the first column, here code.
        Assert.Equal(new object[] { "NOM01", "C:\\Programas\\Nomina.exe" }, gateway.AS_RowRequest("programs", "NOM01", 0, ref owner));
    }

    [Fact]
    public void AppliedUpdatesCanBeFetched()
    {
        var gateway = server.Login();
        object owner = null;
        // The keys are long because SQLite gives integers back as Int64; with int keys the
        // read-back rows would not equal these.
        var rows = new object[] { new object[] { 10L, "Rosa", "Pasto" }, new object[] { 11L, "Juan", "Neiva" } };
        // The stub returns null when every insert succeeds, and through the gateway that arrives
        // as DBNull.Value.
        Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("employees", rows, 0, out int errors, ref owner));
        Assert.Equal(0, errors);
        object parameters = new object[] { 10L };
        // At most 5 rows are asked for, and only the new rows 10 and 11 match, so RecsOut is 2.
        var records = gateway.AS_GetRecords("employees", 5, out int count, 0, "SELECT * FROM employees WHERE code >= ?", ref parameters, ref owner);
        Assert.Equal(rows, records);
        Assert.Equal(2, count);
    }

    [Fact]
    public void ExecutedCommandsTakeEffectAndSqlErrorsComeBack()
    {
        var gateway = server.Login();
        object parameters = new object[] { "Tunja", 3L }, owner = null;
        gateway.AS_Execute("employees", "UPDATE employees SET city = ? WHERE code = ?", ref parameters, ref owner);
        Assert.Equal(new object[] { 3L, "Marta", "Tunja" }, gateway.AS_RowRequest("employees", 3L, 0, ref owner));
        // An SQL error in AS_Execute reaches the caller as a COMException whose message carries
        // SQLite's text, including the unknown table name.
        var error = Assert.Throws<COMException>(() => gateway.AS_Execute("employees", "UPDATE nowhere SET a = 1", ref parameters, ref owner));
        Assert.Contains("nowhere", error.Message);
    }

    [Fact]
    public void GenericGivesTheFirstRowAndTheCount()
    {
        var gateway = server.Login();
        // Generic returns the number of matching rows and hands back only the first row; code 2
        // matches one row.
        Assert.Equal(1, gateway.Generic(new object[] { "SELECT name, city FROM employees WHERE code = ?", 2L }, out object row));
        Assert.Equal(new object[] { "Luis", "Cali" }, row);
    }

    [Fact]
    public void ServerDate()
    {
        var gateway = server.Login();
        // Client and server run on the same machine, so their clocks agree to within the minute
        // allowed.
        Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ProgramExitsAndPaths()
    {
        var gateway = server.Login();
        gateway.ActualizarSalidas("RH02");
        // ActualizarSalidas stores the logged-in user with the program code, and EjecutarSQL reads
        // that back as an array of rows.
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT user FROM exits WHERE program = ?", "RH02" }, out object rows, out _));
        Assert.Equal(new object[] { new object[] { "admin" } }, rows);
        // The unknown code "XX" gives an empty path; known codes get the parameters appended after
        // a space.
        gateway.BuscarPathProgramaArreglo(new object[] { "RH02", "XX", "NOM01" }, "/e 7", "A", "admin", out object paths);
        Assert.Equal(new object[] { "C:\\Programas\\Personal.exe /e 7", "", "C:\\Programas\\Nomina.exe /e 7" }, paths);
    }

    [Fact]
    public void RmtCarriesTheAssignedCompany()
    {
        var gateway = server.Login();
        gateway.AsignaEmpresa(new object[] { "E42" });
        // GenerarRMT stores the company set by AsignaEmpresa in this session and the data joined
        // with commas ("nomina,2026"). It returns the new row's id.
        int id = gateway.GenerarRMT(new object[] { "nomina", 2026 });
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT company, data FROM rmt WHERE id = ?", id }, out object rows, out _));
        Assert.Equal(new object[] { new object[] { "E42", "nomina,2026" } }, rows);
        // Unlike AS_Execute, an SQL error here is returned as 1 with SQLite's message instead of
        // an exception.
        Assert.Equal(1, gateway.EjecutarSQL(new object[] { "SELEC 1" }, out _, out string error));
        Assert.Contains("SELEC", error);
    }
}
