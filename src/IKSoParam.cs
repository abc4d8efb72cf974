/*
 * Declares the COM-visible calls that KSoParam exposes beyond IAppServer. Set_Appserver picks the
 * service endpoint, and then login and the other operations reach the service. Composite data
 * crosses as untyped object values that KSoParam converts to arrays.
 */
namespace KSoParamBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("43C65F53-629E-4DC6-BCAE-986F3AF0D98E")]
    public interface IKSoParam
    {
        void Set_Appserver(string address, string serviceName);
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
