// Plays the COM host's part, as a desktop client would: creates ServiceGateway, logs in, lists the providers and
// the records of the first one. Usage: Example host:port service user password
using System;
using System.Linq;
using ServiceClient;

var gateway = new ServiceGateway();
gateway.Set_Appserver(args[0], args[1]);
int result = gateway.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error);
Console.WriteLine("ProgramLogin: " + result + (string.IsNullOrEmpty(error) ? "" : " " + error));
if (result == 0 && string.IsNullOrEmpty(error))
{
    var providers = (object[])gateway.AS_GetProviderNames();
    Console.WriteLine("Providers: " + string.Join(", ", providers));
    object parameters = DBNull.Value, owner = null;
    var records = (object[])gateway.AS_GetRecords((string)providers[0], -1, out int count, 0, "", ref parameters, ref owner);
    Console.WriteLine(count + " records of " + providers[0] + ":");
    foreach (object[] record in records)
        Console.WriteLine("  " + string.Join(" | ", record));
}
gateway.Dispose();
