/*
 * Exposes a COM object that forwards every call to a WCF service channel, converting COM variant
 * arguments to object arrays and turning each failure into a COMException. Set_Appserver must run
 * first: it stores its two arguments and builds the channel held in com. ProgramLogin records its
 * input so that InicializaServer can later rebuild the channel from the stored arguments and
 * replay the login. Several methods catch a CommunicationException, call InicializaServer and then
 * repeat their call once on the new channel; the others report the failure as an error instead.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KRlIxnonorBD.ServiceReference;

namespace KRlIxnonorBD
{
	[ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("FA9AAB8D-D802-4458-8A2E-8EEF42A71D25"), ProgId("KRlIxnonorBD.KRlIxnonor")]
	public class KRlIxnonor : IKRlIxnonor, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Service channel proxy; null until Set_Appserver runs, and replaced on each later
		/// Set_Appserver or reconnect.
		/// </summary>
		IKactusService com;
		
		/// <summary>
		/// Appended to the exception type name when a communication failure or timeout is reported;
		/// most methods in the second region put two spaces between them.
		/// </summary>
		string MensajeSesionExpirada = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		
		/// <summary>
		/// Last login input, kept so InicializaServer can replay the login; the next two fields
		/// only receive that replay's outputs.
		/// </summary>
		private object g_data_in;
		private object g_data_out;
		private string g_txtError;
		
		/// <summary>
		/// Arguments of the latest Set_Appserver call, reused by InicializaServer to build a new
		/// channel.
		/// </summary>
		private string g_valueA;
		private string g_valueB;
		
		#region "Valores"
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object AS_ApplyUpdates = null;
			// FaultException derives from CommunicationException, so its clause must come first
			// here and in every method below; otherwise a server-side fault would trigger a
			// reconnect and a second call.
			try
			{
				AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (AS_ApplyUpdates == null)
					return DBNull.Value;
				else
					return AS_ApplyUpdates;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Reconnect, then repeat the call once; this retry sits outside the try, so a
				// second failure leaves the method without COMException wrapping, and ErrorCount
				// and OwnerData come from the retried call.
				InicializaServer();
				AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (AS_ApplyUpdates == null)
					return DBNull.Value;
				else
					return AS_ApplyUpdates;
			}
			catch (TimeoutException e)
			{
				// Not retried: the server may already have applied the delta.
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			object AS_GetRecords = null;
			
			// Normalizes input before the call: a null CommandText becomes an empty string, and
			// Params becomes an array, for example DBNull gives { "" }, 5 gives { 5 }, and an
			// existing object[] is passed through unchanged.
			if (CommandText == null)
				CommandText = "";
			if ((Params is DBNull))
				Params = "";
			
			object[] p;
			if ((Params is object[]) & !(Params is DBNull))
				p = (object[]) Params;
			else
			{
				p = new object[1];
				p[0] = Params;
			}
			
			try
			{
				AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
				// The caller's Params is reset to an empty string, so any values the service
				// writes back through p do not reach it.
				Params = "";
				return AS_GetRecords;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
				Params = "";
				return AS_GetRecords;
			}
			catch (TimeoutException)
			{
				// Unlike the other methods, a timeout here also reconnects and repeats the read.
				InicializaServer();
				AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
				Params = "";
				return AS_GetRecords;
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public object AS_DataRequest(string ProviderName, object Data)
		{
			// The cast runs before the try, so a Data value that is neither DBNull nor an object[]
			// throws InvalidCastException without COMException wrapping.
			object[] p = null;
			if (!(Data is DBNull))
				p = (object[]) Data;
			else
			{
				p = new object[1];
				p[0] = "";
			}
			
			try
			{
				return com.AS_DataRequest(ProviderName, p);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, p);
			}
			catch (TimeoutException e)
			{
				// Unlike AS_GetRecords, a timeout here is not retried and is reported as an
				// expired-session error.
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Unlike the AS_ calls above, a communication failure here is not followed by a
				// reconnect; only its message is reported.
				throw new COMException(ex.Message);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		#endregion
		
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The raw input is stored before the cast, so InicializaServer can replay it; a
				// non-null input that is not an object[] fails the cast and surfaces as a
				// COMException from the last clause.
				g_data_in = p_data_in;
				Object[] valores_in = (Object[]) p_data_in;
				Object[] v;
				int re = com.ProgramLogin(valores_in, out v, out p_txtError);
				p_data_out = v;
				return re;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Communication failures and timeouts do not throw: they return 0, with the
				// message in p_txtError and 0 as p_data_out. InicializaServer treats only 1 as
				// failure, so a failed replay still lets the caller's retry go ahead on the new
				// channel.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (TimeoutException e)
			{
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (Exception e)
			{
				throw new COMException(e.Message);
			}
		}
		
		#region "Funciones IKRlIxnonor"
		public int Generic(object pDataIN, out object pDataOUT)
		{
			Object[] aDataIN;
			// DBNull input is sent as { "" }; any other non-null value must be an object[], and
			// since the cast precedes the try, a mismatch throws InvalidCastException unwrapped.
			if (pDataIN is DBNull)
			{
				aDataIN = new object[1];
				aDataIN[0] = "";
			}
			else
			{
				aDataIN = (Object[]) pDataIN;
			}
			
			try
			{
				Object[] pArrDataOUT;
				Int32 iRes = com.Generic(aDataIN, out pArrDataOUT);
				pDataOUT = pArrDataOUT;
				return iRes;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				// A communication failure is not retried here and is reported as an expired
				// session.
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
			}
			catch (Exception exc)
			{
				throw new COMException(exc.GetType().FullName + exc.Message);
			}
		}
		
		public System.DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				// From here on, communication failures and timeouts are reported as an expired
				// session without reconnecting, except in EjecutarSQL.
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}
		
		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}
		
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				// Unlike Generic, the casts in this and the following methods run inside the try,
				// so a non-null value that is not an object[] arrives as a COMException naming
				// InvalidCastException.
				Object[] aArrPrograma = (Object[]) pArrPrograma;
				Object[] pdata;
				com.BuscarPathProgramaArreglo(aArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pdata);
				pDataOUT = pdata;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}
		
		public int GenerarRMT(object pDataIN)
		{
			try
			{
				Object[] aDataIN = (Object[]) pDataIN;
				return com.GenerarRMT(aDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}
		
		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				Object[] aDataIN = (Object[]) pDataIN;
				com.AsignaEmpresa(aDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}
		
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				Object[] aDataIN = (Object[]) pDataIN;
				Object[] pArrDataOUT;
				Int32 iRes = com.EjecutarSQL(aDataIN, out pArrDataOUT, out pStError);
				pDataOUT = pArrDataOUT;
				return iRes;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Reconnects and repeats the call once with the same input; pStError and pDataOUT
				// come from the repeated call, and a second failure propagates unwrapped.
				InicializaServer();
				Object[] aDataIN = (Object[]) pDataIN;
				object[] pArrDataOUT;
				Int32 iRes = com.EjecutarSQL(aDataIN, out pArrDataOUT, out pStError);
				pDataOUT = pArrDataOUT;
				return iRes;
			}
			catch (TimeoutException e)
			{
				// Not retried: the server may already have run the SQL.
				throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}	
		#endregion
		
		/// <summary>
		/// Parameterless for COM activation; the object has no channel until Set_Appserver is
		/// called.
		/// </summary>
		public KRlIxnonor()
		{
		}
		
		/// <summary>
		/// Rebuilds the channel from the stored Set_Appserver arguments and replays the stored
		/// login; a login result of 1 is raised as a COMException carrying the returned error text,
		/// while any other result lets the caller continue.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_valueA, g_valueB);
			if (ProgramLogin(g_data_in, out g_data_out, out g_txtError) == 1)
				throw new COMException(g_txtError);
		}
		
		public void Set_Appserver(string valueA, string valueB)
		{
			g_valueA = valueA;
			g_valueB = valueB;
			// The old channel is closed, or aborted when faulted, before it is replaced.
			Dispose();
			// Set_Appserver does not log in itself; InicializaServer pairs it with a replayed
			// ProgramLogin.
			com = new KactusDiscovery.ServiceWrapper<IKactusService>(valueA, valueB).Channel;
		}
		
		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}
		
		public void Dispose()
		{
			if (com != null)
			{
				// Close on a faulted channel throws, so a faulted channel is aborted instead; com
				// keeps its reference afterwards, and only Set_Appserver replaces it.
				if (((IClientChannel)com).State == CommunicationState.Faulted)
				{
					((IClientChannel)com).Abort();
				}
				else
				{
					((IClientChannel)com).Close();
				}
			}
		}
	}
}
