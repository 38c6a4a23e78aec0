/*
 * Declares the COM-visible interface, under a fixed GUID, that COM clients call for login, generic
 * requests, the server date, SQL execution and related operations; KNmItalt implements it by
 * forwarding each call to a remote service channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmItaltBD
{
    [ComVisible(true)]
    [GuidAttribute("6D1730F8-5097-4A04-8F62-A39E447E5B80")]
    public interface IKNmItalt
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
