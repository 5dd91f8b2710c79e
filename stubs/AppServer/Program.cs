// Stand-in for the application server that ServiceGateway talks to, which cannot be had here. It serves the
// project's own contract (src/ServiceReference/IGatewayContract.cs) over net.tcp under Mono, one service
// instance per session, on an in-memory SQLite database made at start from seed.sql: each table is a provider.
// Usage: mono AppServer.exe host:port service
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;
using ServiceClient.ServiceReference;

[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
class GatewayService : IGatewayContract
{
    static SqliteConnection db;
    string user, company;

    static void Main(string[] args)
    {
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));

        string address = "net.tcp://" + args[0] + "/" + args[1];
        var host = new ServiceHost(typeof(GatewayService));
        var endpoint = host.AddServiceEndpoint(typeof(IGatewayContract), new NetTcpBinding(SecurityMode.None), address);
        foreach (var operation in endpoint.Contract.Operations)
            operation.Behaviors.Add(new ObjectArrayFormatter());
        host.Description.Behaviors.Add(new FaultRelater());
        host.Open();
        Console.WriteLine("AppServer listening on " + address);
        Thread.Sleep(Timeout.Infinite);
    }

    static SqliteCommand Command(string sql, IEnumerable<object> parameters)
    {
        var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var value in parameters)
            command.Parameters.Add(new SqliteParameter { Value = value });
        return command;
    }

    static List<object[]> Rows(string sql, params object[] parameters)
    {
        lock (db)
            using (var command = Command(sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
                return rows;
            }
    }

    static int Run(string sql, params object[] parameters)
    {
        lock (db)
            using (var command = Command(sql, parameters))
                return command.ExecuteNonQuery();
    }

    void LoggedIn()
    {
        if (user == null)
            throw new FaultException("La sesion no ha iniciado");
    }

    // The provider's table name, quoted for SQL; an unknown provider is a fault.
    string Table(string provider)
    {
        LoggedIn();
        if (!TableNames().Contains(provider))
            throw new FaultException("Proveedor desconocido: " + provider);
        return "\"" + provider + "\"";
    }

    static object[] TableNames()
    {
        return Rows("SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => r[0]).ToArray();
    }

    static object[] Columns(string table)
    {
        return Rows("PRAGMA table_info(" + table + ")").Select(r => r[1]).ToArray();
    }

    // The table's rows whose first column equals key.
    static List<object[]> RowsWithKey(string table, object key)
    {
        return Rows("SELECT * FROM " + table + " WHERE \"" + Columns(table)[0] + "\" = ?", key);
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        pDataOUT = new object[0];
        pStError = "";
        if (Rows("SELECT name FROM users WHERE name = ? AND password = ?", pDataIN[0], pDataIN[1]).Count == 0)
        {
            pStError = "Usuario o clave incorrectos";
            return 1;
        }
        user = (string)pDataIN[0];
        pDataOUT = new object[] { user };
        return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        LoggedIn();
        var rows = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray());
        pDataOUT = rows.Count == 0 ? new object[0] : rows[0];
        return rows.Count;
    }

    public DateTime BuscarFechaServidor()
    {
        LoggedIn();
        return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
        LoggedIn();
        Run("INSERT INTO exits VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now.ToString("s"));
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
        LoggedIn();
        pDataOUT = pArrPrograma.Select(code =>
        {
            var path = Rows("SELECT path FROM programs WHERE code = ?", code).Select(r => (string)r[0]).FirstOrDefault();
            return path == null ? "" : string.IsNullOrEmpty(pStParams) ? path : path + " " + pStParams;
        }).ToArray<object>();
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
        LoggedIn();
        company = Convert.ToString(pDataIN[0]);
    }

    public int GenerarRMT(object[] pDataIN)
    {
        LoggedIn();
        return Convert.ToInt32(Rows("INSERT INTO rmt (company, data) VALUES (?, ?); SELECT last_insert_rowid()",
            company, string.Join(",", pDataIN))[0][0]);
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        LoggedIn();
        pDataOUT = new object[0];
        pStError = "";
        try
        {
            pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
            return 0;
        }
        catch (SqliteException ex)
        {
            pStError = ex.Message;
            return 1;
        }
    }

    public object AS_GetProviderNames()
    {
        LoggedIn();
        return TableNames();
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        string table = Table(ProviderName);
        var rows = CommandText == "" ? Rows("SELECT * FROM " + table) : Rows(CommandText, Params);
        var records = rows.Take(Count < 0 ? rows.Count : Count).ToArray<object>();
        RecsOut = records.Length;
        return records;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        string table = Table(ProviderName);
        var errors = new List<object>();
        foreach (object[] row in (object[])Delta)
        {
            try
            {
                Run("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
            }
            catch (SqliteException ex)
            {
                errors.Add(ex.Message);
            }
        }
        ErrorCount = errors.Count;
        return errors.Count == 0 ? null : errors.ToArray();
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
        string table = Table(ProviderName);
        if ("".Equals(Data[0]))
            return Rows("SELECT * FROM " + table).Count;
        return RowsWithKey(table, Data[0]).Count;
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        return Columns(Table(ProviderName));
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        string table = Table(ProviderName);
        return RowsWithKey(table, Row).FirstOrDefault();
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        // An SQL error reaches the client as a fault with its text, through FaultRelater.
        Table(ProviderName);
        Run(CommandText, Params as object[] ?? new object[0]);
    }
}

// Mono's dispatcher ignores [ServiceKnownType]: this formatter reads and writes every part with a serializer
// that knows object[]. Mono hands DeserializeRequest the input parameters and SerializeReply the out and ref
// values, each in declaration order.
class ObjectArrayFormatter : IOperationBehavior, IDispatchMessageFormatter
{
    OperationDescription operation;

    static DataContractSerializer Serializer(MessagePartDescription part, string ns)
    {
        var type = part.Type.IsByRef ? part.Type.GetElementType() : part.Type;
        return new DataContractSerializer(type, part.Name, ns, new[] { typeof(object[]) });
    }

    public void DeserializeRequest(Message message, object[] parameters)
    {
        var body = operation.Messages[0].Body;
        var reader = message.GetReaderAtBodyContents();
        reader.ReadStartElement(body.WrapperName, body.WrapperNamespace);
        for (int i = 0; i < parameters.Length; i++)
            parameters[i] = Serializer(body.Parts[i], body.WrapperNamespace).ReadObject(reader);
    }

    public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
    {
        var reply = operation.Messages[1];
        return Message.CreateMessage(messageVersion, reply.Action, new Reply(reply.Body, parameters, result));
    }

    class Reply : BodyWriter
    {
        readonly MessageBodyDescription body;
        readonly object[] parameters;
        readonly object result;

        public Reply(MessageBodyDescription body, object[] parameters, object result) : base(true)
        {
            this.body = body;
            this.parameters = parameters;
            this.result = result;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
            if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                Serializer(body.ReturnValue, body.WrapperNamespace).WriteObject(writer, result);
            for (int i = 0; i < parameters.Length; i++)
                Serializer(body.Parts[i], body.WrapperNamespace).WriteObject(writer, parameters[i]);
            writer.WriteEndElement();
        }
    }

    public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
    {
        operation = operationDescription;
        dispatchOperation.Formatter = this;
    }

    public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
    public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
    public void Validate(OperationDescription operationDescription) { }
}

// Mono's faults carry no RelatesTo, so the .NET client cannot match them to its request: this handler builds the
// fault from any exception's message and relates it to the request.
class FaultRelater : IServiceBehavior, IErrorHandler
{
    public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
    {
        fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
        fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
    }

    public bool HandleError(Exception error)
    {
        return true;
    }

    public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
        foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            dispatcher.ErrorHandlers.Add(this);
    }

    public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
    public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
}
