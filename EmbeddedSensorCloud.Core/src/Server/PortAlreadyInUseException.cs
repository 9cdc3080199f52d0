/*
 * Server error raised by Start when an active TCP listener already holds the requested port, which
 * it keeps in Port.
 */
namespace EmbeddedSensorCloud.Core.Server
{
	public class PortAlreadyInUseException : ServerException
	{
		/// <summary>
		/// The port in use
		/// </summary>
		public readonly int Port;

		public PortAlreadyInUseException(int port)
			: this(port, "Port already in use")
		{}

		public PortAlreadyInUseException(int port, string message)
			: base(message)
		{
			this.Port = port;
		}
	}
}
