/*
 * Raised by Start when a listener already exists. It holds the endpoint the server is already
 * listening on, not the requested one, and the short constructor builds the message from both.
 */
using System.Net;

namespace EmbeddedSensorCloud.Core.Server
{
	public class ServerAlreadyListeningException : ServerException
	{
		public readonly IPAddress IP;
		public readonly int Port;

		public ServerAlreadyListeningException(IPAddress ip, int port)
			:base(string.Format("Server already listening on endpoint {0}:{1}", ip, port))
		{
			IP = ip;
			Port = port;
		}

		public ServerAlreadyListeningException(IPAddress ip, int port, string message)
			: base(message)
		{
			IP = ip;
			Port = port;
		}
	}
}
