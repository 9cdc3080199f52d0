/*
 * Abstract base for plugin failures that happen after the assembly has loaded. It holds the file
 * path, plugin name and version for the derived activation and initialization exceptions.
 */
using System;

namespace EmbeddedSensorCloud.Core.Plugin
{
	public abstract class PluginCreationException : Exception
	{
		public readonly string Path;
		public readonly string Name;
		public readonly Version Version;

		public PluginCreationException(string message, Exception inner, string path, string pluginName,
			Version pluginVersion)
			: base(message, inner)
		{
			Path = path;
			Name = pluginName;
			Version = pluginVersion;
		}

		public override string ToString()
		{
			return string.Format("Plugin creation at '{0}' failed:{1}   * {2} *", Path, Environment.NewLine, Message);
		}
	}
}
