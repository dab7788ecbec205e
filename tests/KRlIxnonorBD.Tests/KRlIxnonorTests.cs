using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KRlIxnonorBD.Tests
{
	/// <summary>
	/// The stand-in application server, run as its own process on a free port; its console lines
	/// are kept so a test can see which calls reached it.
	/// </summary>
	public sealed class Servidor : IDisposable
	{
		/// <summary>
		/// Found by binding a loopback listener to port 0 and reading the port the system assigned;
		/// the listener is stopped before the server starts, so the port is only free, not
		/// reserved.
		/// </summary>
		public readonly string Puerto;
		/// <summary>
		/// Filled on the process output thread and read by Recibio on the test thread, which is why
		/// every access locks it.
		/// </summary>
		readonly List<string> lineas = new List<string>();
		Process proceso;
		
		public Servidor()
		{
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			Puerto = ((IPEndPoint) libre.LocalEndpoint).Port.ToString();
			libre.Stop();
			Iniciar();
		}
		
		void Iniciar()
		{
			// Cleared so that lines printed by a killed process cannot satisfy Recibio after a
			// restart.
			lock (lineas)
				lineas.Clear();
			// Runs AppServer.exe from the test binaries' folder with standard output redirected,
			// which BeginOutputReadLine needs in order to deliver each printed line.
			proceso = new Process { StartInfo = new ProcessStartInfo("mono", "AppServer.exe " + Puerto) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory } };
			proceso.OutputDataReceived += (s, e) => { lock (lineas) lineas.Add(e.Data); };
			proceso.Start();
			proceso.BeginOutputReadLine();
			// Blocks until the server prints its ready line for this port, so no test connects
			// before the endpoint is open; a server that never starts fails the fixture after 30
			// seconds.
			Assert.True(Recibio("AppServer listo en net.tcp://127.0.0.1:" + Puerto + "/"));
		}
		
		/// <summary>
		/// Waits up to 30 seconds for the server to print linea.
		/// </summary>
		public bool Recibio(string linea)
		{
			return SpinWait.SpinUntil(() => { lock (lineas) return lineas.Contains(linea); }, 30000);
		}
		
		/// <summary>
		/// Kills the process and starts a new one on the same port; the database starts empty.
		/// </summary>
		public void Reiniciar()
		{
			Dispose();
			Iniciar();
		}
		
		/// <summary>
		/// A bridge as a desktop client holds it after Set_Appserver and ProgramLogin.
		/// </summary>
		public KRlIxnonor Conectar(string usuario)
		{
			KRlIxnonor bridge = new KRlIxnonor();
			bridge.Set_Appserver("127.0.0.1", Puerto);
			object datos;
			string error;
			// The result is ignored: with an empty user the login returns 1 and the bridge is
			// still handed back, which ReconexionTests relies on.
			bridge.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
			return bridge;
		}
		
		public void Dispose()
		{
			// Waiting for exit means Reiniciar only starts the new process after the old one is
			// gone.
			proceso.Kill();
			proceso.WaitForExit(30000);
		}
	}
	
	public class KRlIxnonorTests : IClassFixture<Servidor>, IDisposable
	{
		readonly Servidor servidor;
		readonly KRlIxnonor bridge;
		/// <summary>
		/// Passed by ref as OwnerData to the MIDAS calls; no test checks what comes back in it.
		/// </summary>
		object propietario = null;
		
		public KRlIxnonorTests(Servidor servidor)
		{
			this.servidor = servidor;
			// Runs before every test; Dispose below closes this bridge after the test.
			bridge = servidor.Conectar("ana");
		}
		
		public void Dispose()
		{
			// Dispose_CierraElCanal has already disposed this bridge, so a second Dispose must not
			// throw for that test to pass.
			bridge.Dispose();
		}
		
		/// <summary>
		/// Runs sql through EjecutarSQL, which must succeed, and gives back its rows.
		/// </summary>
		object[] Filas(string sql, params object[] valores)
		{
			object datos;
			string error;
			// The SQL goes first and its ? values follow, e.g. Filas("... where id = ?", 1) sends
			// { sql, 1 }; any return other than 0 fails the test.
			Assert.Equal(0, bridge.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out datos, out error));
			return (object[]) datos;
		}
		
		[Fact]
		public void ProgramLogin_DaElUsuarioORechazaUnoVacio()
		{
			object datos;
			string error;
			Assert.Equal(0, bridge.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error));
			Assert.Equal(new object[] { "luis" }, (object[]) datos);
			Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
			Assert.Equal("Falta el usuario", error);
		}
		
		[Fact]
		public void EjecutarSQL_CreaInsertaYLeeOInformaElError()
		{
			Filas("create table sql_prueba (id integer, nombre text)");
			Filas("insert into sql_prueba values (?, ?)", 1, "Ana");
			// SQLite reads integer columns back as 64-bit values, hence 1L although 1 was sent.
			Assert.Equal(new object[] { 1L, "Ana" }, (object[]) Filas("select * from sql_prueba where id = ?", 1).Single());
			object datos;
			string error;
			// For an unknown table the call returns 1 and puts SQLite's message in error instead
			// of throwing.
			Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select * from no_existe" }, out datos, out error));
			Assert.Contains("no such table: no_existe", error);
		}
		
		[Fact]
		public void LecturasMidas()
		{
			Filas("create table lecturas (id integer, nombre text)");
			Filas("insert into lecturas values (1, 'Ana'), (2, 'Luis')");
			Assert.Contains("lecturas", (object[]) bridge.AS_GetProviderNames());
			int registros;
			object parametros = DBNull.Value;
			// A null CommandText is expected to read the whole table; Count 1 keeps one of the two
			// rows, and RecsOut reports 1.
			Assert.Single((object[]) bridge.AS_GetRecords("lecturas", 1, out registros, 0, null, ref parametros, ref propietario));
			Assert.Equal(1, registros);
			parametros = new object[] { 2 };
			object[] filas = (object[]) bridge.AS_GetRecords("lecturas", -1, out registros, 0, "select nombre from lecturas where id = ?", ref parametros, ref propietario);
			Assert.Equal(new object[] { "Luis" }, (object[]) filas.Single());
			// After the call, the bridge is expected to hand Params back as an empty string, not
			// the array that was sent.
			Assert.Equal("", parametros);
			Assert.Equal(new object[] { "id", "nombre" }, (object[]) bridge.AS_GetParams("lecturas", ref propietario));
			// Key 2 is matched against the first column, id, and the whole row comes back.
			Assert.Equal(new object[] { 2L, "Luis" }, (object[]) bridge.AS_RowRequest("lecturas", 2, 0, ref propietario));
			// The server echoes Data, and DBNull.Value is expected back as a one-element array
			// holding an empty string.
			Assert.Equal(new object[] { "" }, (object[]) bridge.AS_DataRequest("lecturas", DBNull.Value));
		}
		
		[Fact]
		public void EscriturasMidas()
		{
			Filas("create table escrituras (id integer primary key, nombre text)");
			int errores;
			object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
			// MaxErrors -1 sets no limit on errors; when no insert fails the server returns null,
			// which the test expects the bridge to give as DBNull.Value.
			Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("escrituras", delta, -1, out errores, ref propietario));
			Assert.Equal(0, errores);
			object parametros = new object[] { "Eva", 2 };
			bridge.AS_Execute("escrituras", "update escrituras set nombre = ? where id = ?", ref parametros, ref propietario);
			// The server replaces Params with the count of changed rows; only one row has id 2, so
			// the count is 1.
			Assert.Equal(1, parametros);
			Assert.Equal(new object[] { "Ana", "Eva" }, Filas("select nombre from escrituras order by id").Select(f => ((object[]) f)[0]));
		}
		
		[Fact]
		public void FuncionesDelServidor()
		{
			object datos;
			Assert.Equal(0, bridge.Generic(new object[] { "a", 1 }, out datos));
			Assert.Equal(new object[] { "a", 1 }, (object[]) datos);
			Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			// The server joins "/programas" and "NOM001" with Path.Combine, giving
			// "/programas/NOM001" with mono's / separator.
			bridge.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "/programas", "A", "ana", out datos);
			Assert.Equal(new object[] { "/programas/NOM001" }, (object[]) datos);
			// The server returns the count of items sent, here 2.
			Assert.Equal(2, bridge.GenerarRMT(new object[] { "x", "y" }));
			bridge.AsignaEmpresa(new object[] { "EMP01" });
			bridge.ActualizarSalidas("NOM001");
			// AsignaEmpresa stores { "EMP01 " } printed in brackets as [EMP01], and the server
			// appends it to the console line of each later call in the session, which Recibio
			// waits for.
			Assert.True(servidor.Recibio("ActualizarSalidas(NOM001) empresa [EMP01]"));
		}
		
		[Fact]
		public void Errores_LleganComoCOMException()
		{
			// A bridge never given a server through Set_Appserver is expected to fail with
			// COMException.
			Assert.Throws<COMException>(() => new KRlIxnonor().BuscarFechaServidor());
			KRlIxnonor sinLogin = new KRlIxnonor();
			sinLogin.Set_Appserver("127.0.0.1", servidor.Puerto);
			// The server's fault for a call made before login is expected to reach the client word
			// for word as the COMException message.
			Assert.Equal("La sesión no ha iniciado sesión: llame primero a ProgramLogin", Assert.Throws<COMException>(() => sinLogin.GenerarRMT(new object[0])).Message);
		}
		
		[Fact]
		public void Dispose_CierraElCanal()
		{
			bridge.Dispose();
			// The channel's ObjectDisposedException is expected to show up inside the COMException
			// message.
			Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
		}
	}
	
	public class ReconexionTests
	{
		[Fact]
		public void TrasReiniciarElServidor_ReconectaYRepiteElLogin()
		{
			// Uses a server of its own, because Reiniciar would wipe the database and sessions of
			// the shared fixture.
			using (Servidor servidor = new Servidor())
			{
				// rechazado logs in with an empty user, which the server refuses; its bridge is
				// kept anyway.
				KRlIxnonor registros = servidor.Conectar("ana"), fecha = servidor.Conectar("ana"), rechazado = servidor.Conectar("");
				// The new process knows none of these sessions and starts with an empty database.
				servidor.Reiniciar();
				int recs;
				object parametros = DBNull.Value, propietario = null;
				// The bridge is expected to reconnect and repeat ana's login so that this read
				// succeeds; "select 7" needs no table, which matters because the database is now
				// empty.
				Assert.Single((object[]) registros.AS_GetRecords("", -1, out recs, 0, "select 7", ref parametros, ref propietario));
				// BuscarFechaServidor is expected to fail with this message rather than recover
				// like the read above.
				Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
				// The repeated login with an empty user is refused again, and its error text
				// becomes the COMException message.
				Assert.Equal("Falta el usuario", Assert.Throws<COMException>(() => rechazado.AS_GetRecords("", -1, out recs, 0, "select 1", ref parametros, ref propietario)).Message);
			}
		}
		
		[Fact]
		public void EscriturasQueVencenElTiempo_NoSeRepiten()
		{
			// A server of its own keeps the slow triggers and the long-held database lock away
			// from other tests.
			using (Servidor servidor = new Servidor())
			{
				// Two writers whose calls will time out, and a reader with an unchanged timeout
				// that checks what reached the database.
				KRlIxnonor sql = servidor.Conectar("ana"), midas = servidor.Conectar("ana"), lector = servidor.Conectar("ana");
				object datos, propietario = null;
				string error;
				int errores;
				// Each insert into these tables runs for seconds; the writers' channels give up after one.
				lector.EjecutarSQL(new object[] { "create view despacio as with recursive c(x) as (select 1 union all select x + 1 from c where x < 20000000) select count(*) from c; create table sql_lenta (id integer); create trigger sql_despacio after insert on sql_lenta begin select * from despacio; end; create table midas_lenta (id integer); create trigger midas_despacio after insert on midas_lenta begin select * from despacio; end" }, out datos, out error);
				// Reads the bridge's private channel field com by reflection and cuts the writers'
				// operation timeout to one second, below the seconds each slow insert takes.
				foreach (KRlIxnonor escritor in new[] { sql, midas })
					((IContextChannel) typeof(KRlIxnonor).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(escritor)).OperationTimeout = TimeSpan.FromSeconds(1);
				Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "insert into sql_lenta values (1)" }, out datos, out error)).Message);
				Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => midas.AS_ApplyUpdates("midas_lenta", new object[] { new object[] { 1 } }, -1, out errores, ref propietario)).Message);
				// The server runs one SQL command at a time under a lock, so this count waits
				// until both slow inserts have finished.
				Assert.Equal(0, lector.EjecutarSQL(new object[] { "select (select count(*) from sql_lenta), (select count(*) from midas_lenta)" }, out datos, out error));
				// One row in each table shows that each timed-out write ran once on the server and
				// was not sent again by the bridge.
				Assert.Equal(new object[] { 1L, 1L }, (object[]) ((object[]) datos).Single());
			}
		}
	}
}
