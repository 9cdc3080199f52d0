using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EmbeddedSensorCloud.Plugin;

namespace EmbeddedSensorCloud.Core.Plugin
{
	/// <summary>
	/// Humble object for handling the plugins.
	/// </summary>
	public class PluginCore
	{
		/// <summary>
		/// Collection of plugins.
		/// </summary>
		private readonly HashSet<AvailablePlugin> plugins;

		/// <summary>
		/// Collection of plugins: a copy taken under the lock, since requests read it on pool
		/// threads while the console adds and removes plugins.
		/// </summary>
		public IEnumerable<AvailablePlugin> Plugins { get { lock (plugins) { return plugins.ToList(); } } }

		/// <summary>
		/// Constructor.
		/// </summary>
		public PluginCore()
		{
			// The set relies on AvailablePlugin's own equality; duplicates by type are rejected in
			// AddPlugin before adding.
			plugins = new HashSet<AvailablePlugin>();
		}

		/// <summary>
		/// Adds a plugin to the HashSet of plugins.
		/// </summary>
		public AvailablePlugin AddPlugin(string path, string[] args = null)
		{
			if (path == null)
			{
				throw new ArgumentException("Plugin path cannot be null");
			}

			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Plugin path must be an existing file");
			}

			Assembly pluginAssembly = null;
			try
			{
				var assemblyBytes = File.ReadAllBytes(path);
				// Loading from bytes rather than the path leaves the file unlocked on disk.
				pluginAssembly = System.Reflection.Assembly.Load(assemblyBytes);
			}
			catch (ArgumentException)
			{
				throw new PluginLoadException("Plugin path cannot be null.");
			}
			catch (FileNotFoundException)
			{
				throw new PluginLoadException(string
					.Format("Invalid file path: '{0}'", path));
			}
			catch (Exception e)
			{
				throw new PluginLoadException(e.Message);
			}

			// Only the first non-abstract exported type implementing IPlugin is created; the
			// method returns after it, and null if none matches.
			var maybePlugin = pluginAssembly.GetExportedTypes().Where(A => !A.IsAbstract);
			foreach (var pluginType in maybePlugin)
			{
				var @interface = pluginType.GetInterface("IPlugin", false);

				if (@interface != null)
				{
					// Check if plugin exist
					foreach (var plugin in plugins)
					{
						// Duplicates are detected by full type name, so the same type loaded from
						// another file is refused.
						if (plugin.Type.FullName.Equals(pluginType.FullName))
						{
							throw new PluginExistingException(plugin.Name, plugin.Version);
						}
					}

					var name = GetAssemblyTitle(pluginAssembly);
					var version = pluginAssembly.GetName().Version;
					IPlugin cPlugin = null;

					// Create instance of plugin
					try
					{
						// An empty args array is treated like null, so the parameterless
						// constructor is used.
						if (args == null || !args.Any())
						{
							cPlugin = (IPlugin)Activator.CreateInstance(pluginType);
						}
						else
						{
							cPlugin = (IPlugin) Activator.CreateInstance(pluginType, args);
						}
					}
					catch (Exception e)
					{
						throw new PluginActivationException("Plugin creation failed", e, path, name, version, pluginType);
					}

					// Call the initialize-method for the plugin
					try
					{
						// Initialize runs before the plugin is added, so a failing plugin is never
						// tracked.
						cPlugin.Initialize();
					}
					catch (Exception e)
					{
						throw new PluginInitializationException("Plugin initialization failed", e, path, name, version);
					}

					// Create AvailablePlugin and return it
					var availablePlugin = new AvailablePlugin(pluginType, path, cPlugin, name, version);
					lock (plugins) { plugins.Add(availablePlugin); }
					return availablePlugin;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes a plugin from the HashSet of plugins.
		/// </summary>
		public bool RemovePlugin(AvailablePlugin plugin)
		{
			if (plugin == null)
			{
				throw new ArgumentException("Plugin cannot be null");
			}

			lock (plugins) { return plugins.Remove(plugin); }
		}

		/// <summary>
		/// Removes all occurances of a plugin from the HashSet of plugins.
		/// </summary>
		public bool RemovePlugin(string pluginName)
		{
			if (string.IsNullOrWhiteSpace(pluginName))
			{
				throw new ArgumentException("Plugin name cannot be null, empty or whitespaced.");
			}

			// Returning inside the loop removes only the first plugin with this name, which also
			// avoids modifying the set while iterating it.
			foreach (var plugin in plugins)
			{
				if (plugin.Name == pluginName)
				{
					return RemovePlugin(plugin);
				}
			}
			return false;
		}
	
		/// <summary>
		/// Clears the HashSet of plugins.
		/// </summary>
		/// <returns>Count</returns>
		public int ClearPlugins()
		{
			lock (plugins)
			{
				var count = plugins.Count;
				plugins.Clear();
				return count;
			}
		}
		
		private string GetAssemblyTitle(Assembly assembly)
		{
			var attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
			if (attributes.Length > 0)
			{
				var titleAttribute = (AssemblyTitleAttribute)attributes[0];
				if (!string.IsNullOrWhiteSpace(titleAttribute.Title))
				{
					return titleAttribute.Title;
				}
			}
			// Falls back to the plugin assembly's own name when the title is missing or blank.
			return assembly.GetName().Name;
		}
	}
}
