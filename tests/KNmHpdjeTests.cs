/*
 * Each test instance takes its own port from a shared counter, starts the stub server on it with
 * the one user ana:secreto, and points a fresh KNmHpdje client at it. The tests pin the client's
 * contract through the server: out values and return codes, how DBNull and scalar arguments are
 * sent, the tab- and newline-joined packet text, server faults surfacing as COMException, and
 * logging in again after the host is restarted. Dispose closes the client and then aborts the
 * host, so no state carries over between tests.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmHpdjeBD;
using KNmHpdjeServer;
using Xunit;

namespace KNmHpdjeBD.Tests
{
	public class KNmHpdjeTests : IDisposable
	{
		private static int nextPort = 18730;
		/// <summary>
		/// Interlocked keeps parallel test instances from sharing a port; the first instance gets
		/// 18731.
		/// </summary>
		private int port = Interlocked.Increment(ref nextPort);
		private ServiceHost host;
		private KNmHpdje kn = new KNmHpdje();
		private object data, owner, prms;
		private string error;

		public KNmHpdjeTests()
		{
			// Users are "name:password" strings that the server's login matches whole.
			host = Servicio.Start(port, "ana:secreto");
			kn.Set_Appserver("localhost", port.ToString());
		}

		public void Dispose()
		{
			kn.Dispose();
			// Abort drops the host at once, even while sessions are still open.
			host.Abort();
		}

		private int Login(string password)
		{
			return kn.ProgramLogin(new object[] { "ana", password }, out data, out error);
		}

		private object[] Sql(params object[] pDataIN)
		{
			// Any negative result fails the test, with the server's error text as the failure
			// message.
			Assert.True(kn.EjecutarSQL(pDataIN, out data, out error) >= 0, error);
			return (object[])data;
		}

		private static string Text(object packet)
		{
			return Encoding.UTF8.GetString((byte[])packet);
		}

		[Fact]
		public void ProgramLogin_AnswersTheServersResultDataAndError()
		{
			// A wrong password gives 0, the server's error text and empty data; the right one
			// gives 1 with the user name in data.
			Assert.Equal(0, Login("mala"));
			Assert.Equal("Usuario o clave no válidos", error);
			Assert.Empty((object[])data);
			Assert.Equal(1, Login("secreto"));
			Assert.Equal(new object[] { "ana" }, (object[])data);
		}

		[Fact]
		public void Dispose_ReleasesTheChannel()
		{
			Login("secreto");
			kn.Dispose();
			Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
		}

		[Fact]
		public void AsignaEmpresa_IsSentBackByGeneric_AndDBNullIsSentAsEmptyString()
		{
			Login("secreto");
			kn.AsignaEmpresa(new object[] { "EMP1" });
			// Generic returns the number of inputs, here 2, and data echoes them after the company
			// set just before.
			Assert.Equal(2, kn.Generic(new object[] { "a", 7 }, out data));
			Assert.Equal(new object[] { "EMP1", "a", 7 }, (object[])data);
			// DBNull is sent as one empty string, so the count is 1.
			Assert.Equal(1, kn.Generic(DBNull.Value, out data));
			Assert.Equal(new object[] { "EMP1", "" }, (object[])data);
		}

		[Fact]
		public void BuscarFechaServidor_IsTheServersDate()
		{
			Login("secreto");
			Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas_AndGenerarRMT_AreRecordedWithTheUser()
		{
			Login("secreto");
			kn.ActualizarSalidas("P01");
			// The database is fresh, so the returned rowids are 1 and then 2; each RMT row holds
			// the inputs joined by tabs and then the user.
			Assert.Equal(1, kn.GenerarRMT(new object[] { "a", "b" }));
			Assert.Equal(2, kn.GenerarRMT(new object[] { "c" }));
			Assert.Equal(new object[] { "P01\tana" }, Sql("SELECT * FROM SALIDAS"));
			Assert.Equal(new object[] { "1\ta\tb\tana", "2\tc\tana" }, Sql("SELECT rowid, * FROM RMT"));
		}

		[Fact]
		public void BuscarPathProgramaArreglo_GivesEachPathOrEmpty()
		{
			Login("secreto");
			Sql("INSERT INTO PROGRAMAS VALUES (@p1, @p2)", "P01", "C:\\p01.exe");
			// Results keep the order of the codes asked for; an unknown code gives "".
			kn.BuscarPathProgramaArreglo(new object[] { "P02", "P01" }, "", "", "ana", out data);
			Assert.Equal(new object[] { "", "C:\\p01.exe" }, (object[])data);
		}

		[Fact]
		public void EjecutarSQL_GivesRowsChangedRowsReadAndErrorText()
		{
			Login("secreto");
			// Two inserted rows give 2, one row read gives 1, and a missing table gives -1 with
			// SQLite's message.
			Assert.Equal(2, kn.EjecutarSQL(new object[] { "INSERT INTO PROGRAMAS VALUES (@p1, 'x'), (@p2, 'y')", "P01", "P02" }, out data, out error));
			Assert.Equal(1, kn.EjecutarSQL(new object[] { "SELECT PATH FROM PROGRAMAS WHERE COD_PROG = @p1", "P02" }, out data, out error));
			Assert.Equal(new object[] { "y" }, (object[])data);
			Assert.Equal(-1, kn.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out data, out error));
			Assert.Contains("no such table: NADA", error);
		}

		[Fact]
		public void AS_GetProviderNames_AndAS_GetParams_DescribeTheTables()
		{
			Login("secreto");
			Assert.Equal("PROGRAMAS\nSALIDAS\nRMT", kn.AS_GetProviderNames());
			Assert.Equal("COD_PROG\nPATH", kn.AS_GetParams("PROGRAMAS", ref owner));
		}

		[Fact]
		public void AS_GetRecords_NormalizesParams_CutsToCount_AndClearsParams()
		{
			Login("secreto");
			int recs;
			prms = DBNull.Value;
			// DBNull parameters reach the server as one empty value bound to @p1, giving "[]";
			// prms then reads "".
			Assert.Equal("[]", Text(kn.AS_GetRecords("", -1, out recs, 0, "SELECT '[' || @p1 || ']'", ref prms, ref owner)));
			Assert.Equal("", prms);
			prms = 5;
			Assert.Equal("6", Text(kn.AS_GetRecords("", -1, out recs, 0, "SELECT @p1 + 1", ref prms, ref owner)));
			prms = new object[] { "a", "b" };
			Assert.Equal("ab", Text(kn.AS_GetRecords("", -1, out recs, 0, "SELECT @p1 || @p2", ref prms, ref owner)));
			Sql("INSERT INTO PROGRAMAS VALUES ('P01', 'x'), ('P02', 'y'), ('P03', 'z')");
			// A null command text reads the whole table, and a count of 2 keeps the first two
			// rows.
			Assert.Equal("P01\tx\nP02\ty", Text(kn.AS_GetRecords("PROGRAMAS", 2, out recs, 0, null, ref prms, ref owner)));
			Assert.Equal(2, recs);
		}

		[Fact]
		public void AS_ApplyUpdates_GivesDBNullWhenNoRowIsRefused_ElseTheRefusedRows()
		{
			Login("secreto");
			int errors;
			// When no row is refused, the server's null reply arrives as DBNull.Value.
			Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("PROGRAMAS", Encoding.UTF8.GetBytes("P01\tx\nP02\ty"), 0, out errors, ref owner));
			Assert.Equal(0, errors);
			// Three fields do not fit the two-column table, so the row is refused and returned as
			// is.
			Assert.Equal("P03\tz\tw", Text(kn.AS_ApplyUpdates("PROGRAMAS", Encoding.UTF8.GetBytes("P03\tz\tw"), 0, out errors, ref owner)));
			Assert.Equal(1, errors);
			Assert.Equal(new object[] { "P01\tx", "P02\ty" }, Sql("SELECT * FROM PROGRAMAS"));
		}

		[Fact]
		public void AS_DataRequest_RowRequest_AndExecute_AnswerFromTheProvider()
		{
			Login("secreto");
			Assert.Equal("PROV\ta\tb", kn.AS_DataRequest("PROV", new object[] { "a", "b" }));
			Assert.Equal("PROV\t", kn.AS_DataRequest("PROV", DBNull.Value));
			prms = "P02";
			kn.AS_Execute("PROGRAMAS", "INSERT INTO PROGRAMAS VALUES ('P01', 'x'), (@p1, 'y')", ref prms, ref owner);
			// The server matches on the first field of the sent row, so "P02\tq" finds the stored
			// "P02\ty".
			Assert.Equal("P02\ty", Text(kn.AS_RowRequest("PROGRAMAS", Encoding.UTF8.GetBytes("P02\tq"), 0, ref owner)));
		}

		[Fact]
		public void AServerFault_ReachesTheCallerAsCOMException()
		{
			// The call is made before any login, so the server's fault text becomes the
			// COMException message.
			Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kn.AsignaEmpresa(new object[] { "EMP1" })).Message);
		}

		private void RestartHost(params string[] users)
		{
			// The new host has an empty in-memory database and its own user list, and every client
			// session is dropped.
			host.Abort();
			host = Servicio.Start(port, users);
		}

		[Fact]
		public void AfterTheServerDropsTheSession_TheCallLogsInAgain()
		{
			Login("secreto");
			RestartHost("ana:secreto");
			// The new session has no user until someone logs in, so this success shows the client
			// logged in again with the saved user and password.
			Assert.Equal(1, kn.EjecutarSQL(new object[] { "SELECT @p1", "ok" }, out data, out error));
			Assert.Equal(new object[] { "ok" }, (object[])data);
			RestartHost("otro:clave");
			int recs;
			// With ana gone, logging in again fails, and the login error reaches the caller as a
			// COMException.
			Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => kn.AS_GetRecords("PROGRAMAS", -1, out recs, 0, "", ref prms, ref owner)).Message);
		}

		[Fact]
		public void OnADroppedConnection_ProgramLoginGivesZero_AndDisposeDoesNotThrow()
		{
			Login("secreto");
			RestartHost("ana:secreto");
			// Right after the restart, the login answers 0 with an error text instead of throwing.
			Assert.Equal(0, Login("secreto"));
			Assert.NotEmpty(error);
			kn.Dispose();
		}
	}
}
