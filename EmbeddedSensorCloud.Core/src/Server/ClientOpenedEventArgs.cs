/*
 * Status event for a newly accepted client, holding its remote port and address. The endpoint must
 * be an IPEndPoint, or the cast throws.
 */
using System;
using System.Net;

namespace EmbeddedSensorCloud.Core.Server
{
	public sealed class ClientOpenedEventArgs : EventArgs
	{
		public readonly int Port;
		public readonly IPAddress IP;

		public ClientOpenedEventArgs(System.Net.EndPoint endPoint)
		{
			var ipEndPoint = (IPEndPoint) endPoint;
			this.Port = ipEndPoint.Port;
			this.IP = ipEndPoint.Address;
		}
	}
}
