using System;
using System.Runtime.InteropServices;

namespace KSlElegiBD
{
    /// <summary>
    /// Exposed to COM clients for login, SQL execution, server date and company selection; the
    /// data-provider members come through the other interface on the class.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F03AEB8-2B5C-4CA5-9DBF-E71BB4B975BB")]
    public interface IKSlElegi
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns the server's status code; the implementation returns 1 on lost connection or
        /// timeout with the reason in p_txtError.
        /// </summary>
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
