/*
 * Status event for a request that failed to parse. ServerCore passes the exception's full ToString
 * text.
 */
using System;

namespace EmbeddedSensorCloud.Core.Server
{
	public sealed class RequestParsingFailedEventArgs : EventArgs
	{
		public readonly string FailureMessage;

		public RequestParsingFailedEventArgs(string failureMessage = null)
		{
			FailureMessage = failureMessage;
		}
	}
}
