/*
 * Declares the COM-visible contract that KNmConva implements, pairing channel setup and login with
 * operations that pass loosely typed object values on to the remote service.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmConvaBD
{
    [Guid("A6B2CD8B-DA0F-44ED-93C0-9DEB8ABEC7EB"), ComVisible(true)]
    public interface IKNmConva
    {
        /// <summary>
        /// Builds the channel that every other member uses, so COM callers invoke it first.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);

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
