/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmPahex implements: a
 * member taking a server and port, a login, and calls passing untyped object arguments, with out
 * parameters for results and error text.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPahexBD
{
    [ComVisible(true)]
    [Guid("8A5D94F8-BC10-48E1-B282-10E875353685")]
    public interface IKNmPahex
    {
        void Set_Appserver(string servidor, string puerto);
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
