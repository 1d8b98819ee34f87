using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the channel factory for the contract T on net.tcp at host and port.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private ChannelFactory<T> factory;

		public ServiceWrapper(string host, string port)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
		}

		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}
}
