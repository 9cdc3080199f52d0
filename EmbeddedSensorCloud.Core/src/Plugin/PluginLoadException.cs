/*
 * Raised when the plugin file cannot be read or loaded as an assembly, and it carries only a
 * message.
 */
using System;

namespace EmbeddedSensorCloud.Core.Plugin
{
	public class PluginLoadException : Exception
	{
		public PluginLoadException(string message)
			:base(message)
		{}

		public override string ToString()
		{
			return string.Format("Plugin loading failed:{0}   * {1} *", Environment.NewLine, Message);
		}
	}
}
