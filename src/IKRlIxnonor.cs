/*
 * Declares the COM-visible contract of the client: pointing it at an application server, logging
 * in, and service calls that take and return object arrays passed as object, with integer result
 * codes and out values.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KRlIxnonorBD
{
	[ComVisible(true), GuidAttribute("691029B7-B7B2-4A6E-8B3C-2CD43849184A")]
	public interface IKRlIxnonor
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
