/*
 * Declares the COM-visible contract that ServiceGateway implements. It covers pointing the client
 * at a host and service, logging in, and forwarding calls whose array payloads travel as object,
 * with results returned through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace ServiceClient
{
    [ComVisible(true)]
    [Guid("5066D551-3FC5-4FFC-BD4C-2DBB4717A908")]
    public interface IServiceGateway
    {
        void Set_Appserver(string host, string service);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua,string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
