/*
 * Declares the COM-visible contract that KAcTipca implements, under a fixed interface GUID that
 * COM clients bind to. Array-valued arguments are typed object so they cross COM as variants; the
 * implementation casts them to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KAcTipcaBD
{
    [ComVisible(true)]
    [Guid("2EE2EC11-72F0-4A6D-A404-AEBB80CB9F26")]
    public interface IKAcTipca
    {
        void Set_Appserver(string valueA, string valueB);
        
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
