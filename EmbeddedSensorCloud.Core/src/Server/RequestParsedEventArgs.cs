/*
 * Status event raised after a request parses, carrying its URL.
 */
using System;

namespace EmbeddedSensorCloud.Core.Server
{
	public sealed class RequestParsedEventArgs : EventArgs
	{
		public readonly string Url;

		public RequestParsedEventArgs(string url)
		{
			this.Url = url;
		}
	}
}
