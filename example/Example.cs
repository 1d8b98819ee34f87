/*
 * Logs in to the application server at the host and port given as the first two arguments, using
 * the user and password given as the next two. It then creates and fills a CIUDADES table through
 * bound SQL values, reads the table back as a UTF-8 packet with its row count, prints the server's
 * date and disposes the client. A failed login prints the error and stops before any SQL runs.
 */
using System;
using System.Text;

namespace Example
{
	/// <summary>
	/// A desktop client's part: Example.exe HOST PORT USER PASSWORD
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			var kn = new KNmHpdjeBD.KNmHpdje();
			kn.Set_Appserver(args[0], args[1]);
			object data;
			string error;
			if (kn.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) != 1)
			{
				Console.WriteLine("Login: " + error);
				kn.Dispose();
				return;
			}
			kn.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO, NOMBRE)" }, out data, out error);
			kn.EjecutarSQL(new object[] { "INSERT INTO CIUDADES VALUES (@p1, @p2), (@p3, @p4)", 1, "Bogotá", 2, "Medellín" }, out data, out error);
			int recs;
			object prms = DBNull.Value, owner = null;
			// A count of -1 with DBNull parameters reads every row of the table.
			var packet = (byte[])kn.AS_GetRecords("CIUDADES", -1, out recs, 0, "", ref prms, ref owner);
			Console.WriteLine("Filas: " + recs);
			Console.WriteLine(Encoding.UTF8.GetString(packet));
			Console.WriteLine("Fecha del servidor: " + kn.BuscarFechaServidor());
			kn.Dispose();
		}
	}
}
