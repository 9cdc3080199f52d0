/*
 * Status event that carries no data; its type alone is the signal.
 */
using System;

namespace EmbeddedSensorCloud.Core.Server
{
	public sealed class RespondedEventArgs : EventArgs
	{
		public RespondedEventArgs()
		{
		}
	}
}
