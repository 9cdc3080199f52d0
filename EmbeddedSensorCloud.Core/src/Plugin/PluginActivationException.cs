/*
 * Carries the plugin type whose constructor call failed. Its text names the plugin and the inner
 * error, then lists the constructors that reflection returns for that type, one per line.
 */
using System;
using System.Linq;

namespace EmbeddedSensorCloud.Core.Plugin
{
	public class PluginActivationException : PluginCreationException
	{
		private readonly Type pluginType;

		public PluginActivationException(string message, Exception inner, string path, string pluginName,
			Version pluginVersion, Type pluginType)
			: base(message, inner, path, pluginName, pluginVersion)
		{
			this.pluginType = pluginType;
		}

		public override string ToString()
		{
			var message = new System.Text.StringBuilder();
			// The text reads InnerException.Message, so a non-null inner exception must be passed
			// to the constructor.
			message.AppendFormat("Activation of plugin '{0}' {1} at {2} failed:{3}   * {4} *{5}", Name, Version, Path,
				Environment.NewLine, InnerException.Message, Environment.NewLine);
			var constructors = pluginType.GetConstructors();
			for (var i = 0; i < constructors.Length; i++)
			{
				var mod = constructors[i].IsPublic ? "+" : "-";
				// Each parameter prints as name:TypeName, for example (path:String, count:Int32).
				var parameters = string.Join(", ",
					constructors[i].GetParameters().Select(P => P.Name + ":" + P.ParameterType.Name));
				message.AppendFormat("   {0} {1} ({2})", mod, pluginType.Name, parameters); 
				// Line breaks go only between entries, so the text has no trailing newline after
				// the last constructor.
				if (i + 1 < constructors.Length) { message.AppendLine(); }
			}
			return message.ToString();
		}
	}
}
