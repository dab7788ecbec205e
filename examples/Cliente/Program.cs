using System;
using System.Linq;
using KRlIxnonorBD;

namespace Cliente
{
	/// <summary>
	/// Plays the desktop client that creates KRlIxnonor through COM:
	/// Cliente.exe HOST PORT USER PASSWORD [SQL ...]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			using (KRlIxnonor bridge = new KRlIxnonor())
			{
				bridge.Set_Appserver(args[0], args[1]);
				object datos;
				string error;
				if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
				{
					Console.WriteLine("ProgramLogin: " + error);
					return 1;
				}
				Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
				foreach (string sql in args.Skip(4))
				{
					if (bridge.EjecutarSQL(new object[] { sql }, out datos, out error) == 1)
						Console.WriteLine(sql + ": " + error);
					else
						Imprimir(sql, datos);
				}
				foreach (object proveedor in (object[]) bridge.AS_GetProviderNames())
				{
					int registros;
					object parametros = DBNull.Value;
					object propietario = null;
					Imprimir(proveedor + " (AS_GetRecords)", bridge.AS_GetRecords((string) proveedor, -1, out registros, 0, null, ref parametros, ref propietario));
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Prints each row, an object[], on a line of its own.
		/// </summary>
		static void Imprimir(string titulo, object filas)
		{
			Console.WriteLine(titulo);
			foreach (object[] fila in (object[]) filas)
				Console.WriteLine("  " + string.Join(" | ", fila));
		}
	}
}
