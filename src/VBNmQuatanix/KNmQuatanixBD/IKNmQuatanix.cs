/*
 * Declares the COM-visible interface, with a fixed GUID, through which COM clients reach the
 * service operations other than the AS_ calls. Array arguments are typed as object so they can
 * cross COM as variants.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;



namespace KNmQuatanixBD
{
    [Guid("964F2EB0-373C-439C-AAA9-DAFB5B604153")]
    [ComVisible(true)]
    public interface IKNmQuatanix
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// The implementation treats a result of 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);

    }

}
