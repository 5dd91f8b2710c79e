using System;
using System.ServiceModel;

namespace ServiceClient.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRsiieWCF", SessionMode = SessionMode.Required)]
    public interface IGatewayContract
    {
        #region Appserver
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRsiieWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion
        #region Logeo
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRsiieWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 ProgramLogin(Object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/Generic", ReplyAction = "http://kactus/IKNmRsiieWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 Generic(Object[] pDataIN, out object[] pDataOUT);
        #endregion
        #region Extra
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRsiieWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRsiieWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);

        
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRsiieWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma,String pStParams,String pStTipUsua,String pStCodUsua, out object[] pDataOUT);
        #endregion
        #region Extra 2
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRsiieWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 GenerarRMT(Object[] pDataIN);
        #endregion
        #region Extra 3
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRsiieWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(Object[] pDataIN);
        #endregion
        #region Extra 4
        [OperationContract(Action = "http://kactus/IKNmRsiieWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRsiieWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 EjecutarSQL(Object[] pDataIN,out object[] pDataOUT, out string pStError);
        #endregion
     }
}
