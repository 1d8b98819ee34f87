/*
 * Exposes a remote service to COM clients by forwarding each call over a session-based WCF channel
 * and turning service errors into COMException. Set_Appserver builds the channel from a host and
 * port, and ProgramLogin must follow so the session is logged in. Both store their inputs in
 * fields, and InicializaServer replays those fields to rebuild the channel and log in again.
 * Several methods call InicializaServer and retry once when a call fails with a connection error
 * or, in some methods, a timeout; the others raise an error instead. COM Variant arguments arrive
 * as object and are cast or wrapped into the object[] that the service contract takes.
 */
using System;
using Midas;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmHpdjeBD
{
	/// <summary>
	/// COM clients bind to this interface through its Guid and member order, so changing either
	/// breaks callers that were compiled against it.
	/// </summary>
	[ComVisible(true)]
	[Guid("AC3D9416-7AD2-4614-8053-CDBC50208783")]
	public interface IKNmHpdje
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

	/// <summary>
	/// AutoDual gives COM clients both late and early binding to the public members, and the ProgId
	/// lets them create the object by name.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("9C34052A-8300-48F8-B5C1-D14E06B0AE49")]
	[ProgId("KNmHpdjeBD.KNmHpdje")]
	public class KNmHpdje : IKNmHpdje, IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs, so any call before that throws NullReferenceException
		/// inside the try, and the catch-all rethrows it as COMException.
		/// </summary>
		private ServiceReference.IKNmHpdjeWCF com;
		/// <summary>
		/// Last input given to ProgramLogin, kept so InicializaServer can log in again with it
		/// after a reconnect.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Filled by the replayed login in InicializaServer; g_Txterror becomes the COMException
		/// message when that login fails.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Written by Set_Appserver and read back by InicializaServer to rebuild the same endpoint.
		/// </summary>
		private string g_host;
		private string g_port;
		/// <summary>
		/// Added after the exception type name when a timeout, or in some methods a connection
		/// error, is raised without a retry.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object V;
			try
			{
				// Reconnects and retries once on both a connection error and a timeout.
				V = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result becomes DBNull.Value, which COM interop passes as a Null variant
				// instead of Empty.
				return (V == null) ? DBNull.Value : V;
			}
			catch (FaultException e)
			{
				// Caught before CommunicationException, which it derives from, so a fault reported
				// by the service is raised with its own message and never triggers a reconnect.
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				// The retry runs outside the try, so if the second attempt fails its exception
				// reaches the caller unwrapped; ErrorCount and OwnerData then come from this
				// second call.
				InicializaServer();
				V = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				return (V == null) ? DBNull.Value : V;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				V = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (V == null) ? DBNull.Value : V;
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// The service gets an empty string instead of null.
			if (CommandText == null) CommandText = "";
			if (Params is DBNull) Params = "";
			object[] pDataIN;
			// DBNull was already turned into "", so it ends up as the one-element array {""}. A
			// single value such as 5 becomes {5}, and an object[] passes through unchanged.
			if (Params is object[]) pDataIN = (object[])Params; else { pDataIN = new object[1]; pDataIN[0] = Params; }
			object V;
			try
			{
				V = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
				// Params is set to "" after every successful call, so anything the service writes
				// back into pDataIN is not returned to the caller.
				Params = "";
				return V;
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				V = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
				Params = "";
				return V;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				// Same single retry as the connection case, again outside the try.
				V = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
				Params = "";
				return V;
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

		public object AS_DataRequest(String ProviderName, object Data)
		{
			object[] pDataIN;
			// This cast runs before the try, so Data that is neither DBNull nor object[] raises
			// InvalidCastException rather than COMException.
			if (!(Data is DBNull)) pDataIN = (object[])Data; else { pDataIN = new object[1]; pDataIN[0] = ""; }
			try
			{
				return com.AS_DataRequest(ProviderName, pDataIN);
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// Retries only after a connection error; a timeout is raised below without a
				// retry.
				return com.AS_DataRequest(ProviderName, pDataIN);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// Same reconnect-and-retry-once rule as AS_DataRequest: connection errors are
				// retried, timeouts are not.
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// Retries only after a connection error, and OwnerData is then filled by the
				// second call.
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// Retries only after a connection error; timeouts go to the next handler.
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				// No reconnect here: connection errors and timeouts are both raised as
				// COMException.
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.Message);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception x)
			{
				throw new COMException(x.GetType().FullName + x.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the cast so InicializaServer replays exactly what the caller
				// passed, even if the cast below fails.
				g_data_in = p_data_in;
				object[] pDataIN = (object[])p_data_in;
				object[] pDataOUT;
				int r = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
				p_data_out = pDataOUT;
				return r;
			}
			catch (FaultException x)
			{
				throw new COMException(x.Message);
			}
			catch (CommunicationException e)
			{
				// Connection errors and timeouts do not throw here. The method returns 0, sets
				// p_data_out to a boxed 0 and puts the error text in p_txtError, and
				// InicializaServer treats that 0 as a failed login.
				p_data_out = 0;
				p_txtError = e.Message;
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


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;
            // DBNull becomes {""}; any value other than DBNull or object[] makes the cast throw
            // before the try.
            if (pDataIN is DBNull)
            {
                p = new object[1] { "" };
            }
            else
            {
                p = (object[])pDataIN;
            }
            try
            {
				object[] pData;
				int r = com.Generic(p, out pData);
				pDataOUT = pData;
				return r;
			}
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                // Neither connection errors nor timeouts are retried; both are raised with the
                // type name followed by Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception x)
            {
                throw new COMException(x.GetType().FullName + x.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No reconnect. Error text here and in the methods below puts two spaces between
                // the type name and the message.
                return com.BuscarFechaServidor();
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                 throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                 throw new COMException(x.GetType().FullName + "  " + Message);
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
                // Any failure is raised as COMException; the channel is not rebuilt.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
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
                // The cast runs inside the try, so a non-array argument is raised as COMException
                // prefixed with the InvalidCastException type name.
                object[] pPrograma = (object[])pArrPrograma;
                object[] pData;
                com.BuscarPathProgramaArreglo(pPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);
                pDataOUT = pData;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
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
                // A non-array pDataIN is raised as COMException through the catch-all; there is no
                // retry.
                object[] p = (object[])pDataIN;
                return com.GenerarRMT(p);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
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
                // Same casting and error handling as GenerarRMT; the service returns nothing.
                object[] p = (object[])pDataIN;
                com.AsignaEmpresa(p);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pParam;
            int vSql;
            try
            {
                pParam = (object[])pDataIN;
                // pParam is the input and also receives the output array, which pDataOUT then
                // exposes.
                vSql = com.EjecutarSQL(pParam, out pParam, out pStError);
                pDataOUT = pParam;
                return vSql;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // pParam is read again from pDataIN because the failed call may have replaced it
                // through the out parameter.
                pParam = (object[])pDataIN;
                vSql = com.EjecutarSQL(pParam, out pParam, out pStError);
                pDataOUT = pParam;
                return vSql;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // The timeout retry matches the connection retry and also runs outside the try.
                pParam = (object[])pDataIN;
                vSql = com.EjecutarSQL(pParam, out pParam, out pStError);
                pDataOUT = pParam;
                return vSql;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values, then logs in again with the last
        /// login data. The service contract requires a session, so a new channel has no login until
        /// this runs. Set_Appserver and ProgramLogin must have run first, or the stored values are
        /// null. A login result other than 1 is a failure and is raised with the server's error text,
        /// as is a connection error or timeout during this login, which returns 0 from ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 1)
                throw (new COMException(g_Txterror));
        }

        /// <summary>
        /// valueA is the server's host and valueB its port. The values are stored before the channel
        /// is built so that a reconnect can reuse them.
        /// Each call aborts the channel held in com, if any, and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
                ((ICommunicationObject)com).Abort();
			com = new ServiceWrapper<ServiceReference.IKNmHpdjeWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
		{
			if(com != null)
			{
				// Close on a faulted channel throws, so a faulted channel is aborted and any other
				// state is closed.
				if (((ICommunicationObject)com).State == CommunicationState.Faulted)
				{
					((ICommunicationObject)com).Abort();
				}
				else
				{
					((ICommunicationObject)com).Close();
				}
			}
		}
	}
}
