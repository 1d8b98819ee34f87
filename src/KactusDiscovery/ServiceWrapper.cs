using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the channel factory for the contract T on net.tcp at valueA (host) and valueB (port).
	/// </summary>
	public class ServiceWrapper<T>
	{
		private ChannelFactory<T> factory;

		public ServiceWrapper(string valueA, string valueB)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
		}

		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}
}
