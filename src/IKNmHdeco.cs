/*
 * COM-visible contract, fixed by its GUID, that COM clients bind to; KNmHdeco implements it by
 * forwarding each call to a WCF channel. Parameters typed object carry COM variants, which the
 * implementation mostly expects to be object arrays.
 */
using System;

namespace KNmHdecoBD {

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("C39B234A-A811-4A3C-96D8-FFA8D39DD144")]
    public interface IKNmHdeco {
        void Set_Appserver(string host, string port);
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
