/*
 * Raised when a plugin type with the same full name is already registered. It keeps the name and
 * version of the plugin that is already present.
 */
using System;

namespace EmbeddedSensorCloud.Core.Plugin
{
	public class PluginExistingException : Exception
	{
		public readonly string PluginName;
		public readonly Version PluginVersion;

		public PluginExistingException(string pluginName, Version pluginVersion)
		{
			PluginName = pluginName;
			PluginVersion = pluginVersion;
		}

		public override string ToString()
		{
			return string.Format("'{0}' v{1} already exists.", PluginName, PluginVersion);
		}
	}
}
