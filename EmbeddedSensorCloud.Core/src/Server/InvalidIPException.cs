/*
 * Server error for an unusable IP address, keeping the rejected address as text. ServerCore.Start
 * raises it for the none addresses.
 */
namespace EmbeddedSensorCloud.Core.Server
{
	public class InvalidIPException : ServerException
	{
		public readonly string IP;

		public InvalidIPException(string ip)
			: this(ip, "Invalid ip address")
		{}

		public InvalidIPException(string ip, string message)
			: base(message)
		{
			IP = ip;
		}
	}
}
