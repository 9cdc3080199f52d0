/*
 * Status event for a finished client, holding its remote port and address. The endpoint must be an
 * IPEndPoint, or the cast throws.
 */
using System;
using System.Net;

namespace EmbeddedSensorCloud.Core.Server
{
	public sealed class ClientClosedEventArgs : EventArgs
	{
		public readonly int Port;
		public readonly IPAddress IP;

		public ClientClosedEventArgs(System.Net.EndPoint endPoint)
		{
			var ipEndPoint = (IPEndPoint)endPoint;
			this.Port = ipEndPoint.Port;
			this.IP = ipEndPoint.Address;
		}
	}
}
