/*
 * Reports a plugin that was created but whose Initialize call threw. Its text includes the inner
 * exception's message, so a non-null inner exception is expected.
 */
using System;

namespace EmbeddedSensorCloud.Core.Plugin
{
	public class PluginInitializationException : PluginCreationException
	{
		public PluginInitializationException(string message, Exception inner, string path, string pluginName, Version pluginVersion)
			: base(message, inner, path, pluginName, pluginVersion)
		{}

		public override string ToString()
		{
			return string.Format("Initialization of plugin '{0}' {1} at '{2}' failed:{3}   * {4} *", Name, Version, Path, Environment.NewLine, this.InnerException.Message);
		}
	}
}
