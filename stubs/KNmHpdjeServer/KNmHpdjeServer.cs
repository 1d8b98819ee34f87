// Stand-in for the application server that KNmHpdjeBD talks to: it serves IKNmHpdjeWCF on net.tcp,
// one session per client, over a fresh in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using KNmHpdjeBD.ServiceReference;

namespace KNmHpdjeServer
{
	public class Host : ServiceHost
	{
		public SqliteConnection Db;
		public string[] Users;

		public Host(string[] users) : base(typeof(Servicio))
		{
			Users = users;
			Db = new SqliteConnection("Data Source=:memory:");
			Db.Open();
			var cmd = Db.CreateCommand();
			cmd.CommandText = "CREATE TABLE PROGRAMAS (COD_PROG, PATH); CREATE TABLE SALIDAS (COD_PROG, USUARIO); CREATE TABLE RMT (DATOS, USUARIO)";
			cmd.ExecuteNonQuery();
		}
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servicio : IKNmHpdjeWCF
	{
		private string user;
		private object company;

		public static ServiceHost Start(int port, params string[] users)
		{
			var host = new Host(users);
			host.AddServiceEndpoint(typeof(IKNmHpdjeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmHpdjeWCF");
			host.Open();
			return host;
		}

		public static void Main(string[] args)
		{
			Start(int.Parse(args[0]), args.Skip(1).ToArray());
			Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/IKNmHpdjeWCF");
			Thread.Sleep(Timeout.Infinite);
		}

		private void Check()
		{
			if (user == null) throw new FaultException("Sesión no iniciada");
		}

		/// <summary>
		/// Runs sql on the host's database with values bound as @p1, @p2... and returns the rows read,
		/// fields joined by tabs; changed is the count of rows that it changed.
		/// </summary>
		private List<string> Query(string sql, object[] values, out int changed)
		{
			Check();
			var db = ((Host)OperationContext.Current.Host).Db;
			lock (db)
			{
				var cmd = db.CreateCommand();
				cmd.CommandText = sql;
				for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
				var rows = new List<string>();
				using (var r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						var f = new string[r.FieldCount];
						for (int i = 0; i < f.Length; i++) f[i] = Convert.ToString(r.GetValue(i));
						rows.Add(string.Join("\t", f));
					}
					changed = r.RecordsAffected;
				}
				return rows;
			}
		}

		private List<string> Query(string sql, params object[] values)
		{
			int changed;
			return Query(sql, values, out changed);
		}

		private static byte[] Packet(IEnumerable<string> rows)
		{
			return Encoding.UTF8.GetBytes(string.Join("\n", rows));
		}

		private static string[] Rows(object packet)
		{
			return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			if (((Host)OperationContext.Current.Host).Users.Contains(pDataIN[0] + ":" + pDataIN[1]))
			{
				user = (string)pDataIN[0];
				pDataOUT = new object[] { user };
				pStError = "";
				return 1;
			}
			pDataOUT = new object[0];
			pStError = "Usuario o clave no válidos";
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Check();
			company = pDataIN[0];
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Check();
			pDataOUT = new[] { company }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Query("INSERT INTO SALIDAS VALUES (@p1, @p2)", pStCodProg, user);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = pArrPrograma.Select(c => (object)(Query("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = @p1", c).FirstOrDefault() ?? "")).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			return int.Parse(Query("INSERT INTO RMT VALUES (@p1, @p2) RETURNING rowid", string.Join("\t", pDataIN), user)[0]);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pStError = "";
			int changed;
			try
			{
				var rows = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out changed);
				pDataOUT = rows.ToArray<object>();
				return rows.Count > 0 ? rows.Count : changed;
			}
			catch (SqliteException e)
			{
				pDataOUT = new object[0];
				pStError = e.Message;
				return -1;
			}
		}

		public object AS_GetProviderNames()
		{
			return string.Join("\n", Query("SELECT name FROM sqlite_master WHERE type = 'table'"));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return string.Join("\n", Query("SELECT name FROM pragma_table_info(@p1)", ProviderName));
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			var rows = Query(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
			if (Count != -1) rows = rows.Take(Count).ToList();
			RecsOut = rows.Count;
			return Packet(rows);
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			var refused = new List<string>();
			foreach (var row in Rows(Delta))
			{
				var f = row.Split('\t');
				try
				{
					Query("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", f.Select((v, i) => "@p" + (i + 1))) + ")", f);
				}
				catch (SqliteException)
				{
					refused.Add(row);
				}
			}
			ErrorCount = refused.Count;
			return refused.Count == 0 ? null : Packet(refused);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Check();
			return ProviderName + "\t" + string.Join("\t", Data);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			var key = Rows(Row)[0].Split('\t')[0];
			return Packet(Query("SELECT * FROM " + ProviderName).Where(r => r.Split('\t')[0] == key));
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Query(CommandText, Params);
		}
	}
}
