/*
 * Raised by Stop when no listener exists, so there is nothing to stop.
 */
namespace EmbeddedSensorCloud.Core.Server
{
	public class ServerNotListeningException : ServerException
	{
		public ServerNotListeningException()
			:base("Server not listening")
		{}

		public ServerNotListeningException(string message)
			:base(message)
		{}
	}
}
