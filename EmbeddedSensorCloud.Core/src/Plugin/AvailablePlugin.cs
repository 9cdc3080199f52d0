/*
 * Records one loaded plugin: its type, source path, created instance, name and version. All are
 * set once by the constructor and read-only afterward.
 */
using System;
using EmbeddedSensorCloud.Plugin;

namespace EmbeddedSensorCloud.Core.Plugin {
    public class AvailablePlugin {
        public string Path { get; private set; }
        public IPlugin Instance { get; private set; }
        public string Name { get; private set; }
        public Version Version { get; private set; }
        public Type Type { get; private set; }

        /// <summary>
        /// No argument is checked, so nulls are stored as given.
        /// </summary>
        public AvailablePlugin(Type type, string path, IPlugin instance, string name, Version version) {
            Type = type;
            Path = path;
            Instance = instance;
            Name = name;
            Version = version;
        }
    }
}
