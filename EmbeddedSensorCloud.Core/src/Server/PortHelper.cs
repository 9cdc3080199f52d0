using System.Linq;
using System.Net.NetworkInformation;

namespace EmbeddedSensorCloud.Core.Server
{
	/// <summary>
	/// Helper class for checking TCP ports
	/// </summary>
	static class PortHelper
	{
		internal static bool IsUsed(int port)
		{
			// Checks listeners on every local address, so a port bound on any interface counts as
			// used.
			return IPGlobalProperties
				.GetIPGlobalProperties()
				.GetActiveTcpListeners()
				.Any(I => I.Port == port);
		}
	}
}
