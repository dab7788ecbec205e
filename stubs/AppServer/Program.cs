// Stand-in for the remote application server behind IKactusService, which this project does not hold.
// It hosts the project's own contract at net.tcp://127.0.0.1:PORT/ and answers from one SQLite database
// in memory that all sessions share; a provider is a table. Its login is a stand-in for sign-in: it
// checks no password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KRlIxnonorBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
	/// <summary>
	/// One instance per session: the logged-in user and the company are kept for the session.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class ServidorKactus : IKactusService
	{
		static readonly SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
		string usuario;
		string empresa;
		
		static ServidorKactus()
		{
			conexion.Open();
		}
		
		/// <summary>
		/// Prints the call's line and refuses every call but ProgramLogin before a login.
		/// </summary>
		void Registrar(string nombre, params object[] argumentos)
		{
			Console.WriteLine(nombre + "(" + string.Join(", ", argumentos.Select(Mostrar)) + ")" + (empresa == null ? "" : " empresa " + empresa));
			if (usuario == null && nombre != "ProgramLogin")
				throw new FaultException("La sesión no ha iniciado sesión: llame primero a ProgramLogin");
		}
		
		static string Mostrar(object valor)
		{
			object[] arreglo = valor as object[];
			return arreglo == null ? Convert.ToString(valor ?? "null") : "[" + string.Join(", ", arreglo.Select(Mostrar)) + "]";
		}
		
		static string Nombre(string nombre)
		{
			return "\"" + nombre + "\"";
		}
		
		/// <summary>
		/// Runs sql with valores bound in order to its ? placeholders and gives back the rows read,
		/// each an object[]; an SQLite error becomes a fault with SQLite's message.
		/// </summary>
		static object[] Ejecutar(string sql, object[] valores, out int cambiadas)
		{
			lock (conexion)
			{
				try
				{
					using (SqliteCommand comando = new SqliteCommand(sql, conexion))
					{
						foreach (object valor in valores ?? new object[0])
							comando.Parameters.Add(new SqliteParameter { Value = valor });
						using (SqliteDataReader lector = comando.ExecuteReader())
						{
							List<object> filas = new List<object>();
							while (lector.Read())
							{
								object[] fila = new object[lector.FieldCount];
								lector.GetValues(fila);
								filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
							}
							cambiadas = lector.RecordsAffected;
							return filas.ToArray();
						}
					}
				}
				catch (SqliteException ex)
				{
					throw new FaultException(ex.Message);
				}
			}
		}
		
		static object[] Columnas(string ProviderName)
		{
			return Ejecutar("pragma table_info(" + Nombre(ProviderName) + ")", null, out _).Select(f => ((object[]) f)[1]).ToArray();
		}
		
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
			List<object> errores = new List<object>();
			foreach (object[] fila in (object[]) Delta)
			{
				try
				{
					Ejecutar("insert into " + Nombre(ProviderName) + " values (" + string.Join(", ", fila.Select(v => "?")) + ")", fila, out _);
				}
				catch (FaultException ex)
				{
					errores.Add(ex.Message);
					if (MaxErrors >= 0 && errores.Count >= MaxErrors)
						break;
				}
			}
			ErrorCount = errores.Count;
			return errores.Count == 0 ? null : errores.ToArray();
		}
		
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
			object[] filas = Ejecutar(CommandText == "" ? "select * from " + Nombre(ProviderName) : CommandText, Params, out _);
			if (Count >= 0)
				filas = filas.Take(Count).ToArray();
			RecsOut = filas.Length;
			return filas;
		}
		
		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Registrar("AS_DataRequest", ProviderName, Data);
			return Data;
		}
		
		public object AS_GetProviderNames()
		{
			Registrar("AS_GetProviderNames");
			return Ejecutar("select name from sqlite_master where type = 'table'", null, out _).Select(f => ((object[]) f)[0]).ToArray();
		}
		
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Registrar("AS_GetParams", ProviderName);
			return Columnas(ProviderName);
		}
		
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Registrar("AS_RowRequest", ProviderName, Row, RequestType);
			object[] filas = Ejecutar("select * from " + Nombre(ProviderName) + " where " + Nombre(Convert.ToString(Columnas(ProviderName)[0])) + " = ?", new object[] { Row }, out _);
			return filas.FirstOrDefault();
		}
		
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Registrar("AS_Execute", ProviderName, CommandText, Params);
			int cambiadas;
			Ejecutar(CommandText, Params as object[], out cambiadas);
			Params = cambiadas;
		}
		
		/// <summary>
		/// pDataIN[0] is the user; an empty one is refused with 1.
		/// </summary>
		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Registrar("ProgramLogin", pDataIN);
			pDataOUT = null;
			pStError = "";
			string pedido = Convert.ToString(pDataIN.FirstOrDefault());
			if (pedido == "")
			{
				pStError = "Falta el usuario";
				return 1;
			}
			usuario = pedido;
			pDataOUT = new object[] { usuario };
			return 0;
		}
		
		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Registrar("Generic", pDataIN);
			pDataOUT = pDataIN;
			return 0;
		}
		
		public DateTime BuscarFechaServidor()
		{
			Registrar("BuscarFechaServidor");
			return DateTime.Now;
		}
		
		public void ActualizarSalidas(string pStCodProg)
		{
			Registrar("ActualizarSalidas", pStCodProg);
		}
		
		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(codigo => (object) Path.Combine(pStParams, Convert.ToString(codigo))).ToArray();
		}
		
		public int GenerarRMT(object[] pDataIN)
		{
			Registrar("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}
		
		public void AsignaEmpresa(object[] pDataIN)
		{
			Registrar("AsignaEmpresa", pDataIN);
			empresa = Mostrar(pDataIN);
		}
		
		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Registrar("EjecutarSQL", pDataIN);
			pDataOUT = null;
			pStError = "";
			try
			{
				pDataOUT = Ejecutar(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray(), out _);
				return 0;
			}
			catch (FaultException ex)
			{
				pStError = ex.Message;
				return 1;
			}
		}
	}
	
	class Program
	{
		/// <summary>
		/// AppServer.exe PORT: hosts the service until the process is ended.
		/// </summary>
		static void Main(string[] args)
		{
			ServiceHost host = new ServiceHost(typeof(ServidorKactus));
			ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKactusService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/");
			SerializadorObjetos.Aplicar(punto.Contract);
			host.Open();
			Console.WriteLine("AppServer listo en " + punto.Address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
