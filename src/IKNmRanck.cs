/*
 * Declares the COM-visible contract, under a fixed interface GUID, through which COM clients
 * choose the application server, log in, and send generic, server-date, program-path, RMT,
 * company-assignment and SQL requests.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRanckBD
{
    [ComVisible(true)]
    [Guid("6D64A5F1-EFAB-4648-B60E-10747991A9A1")]
    public interface IKNmRanck
    {
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
