using System.IO;
using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Core.Plugin;

namespace EmbeddedSensorCloud.Console.Commands {
    /// <summary>
    /// Command class to control the plugins
    /// </summary>
    public class PluginCommand : CommandBase {
        /// <summary>
        /// The worker
        /// </summary>
        private readonly PluginCore worker;
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginCommand"/> class
        /// </summary>
        /// <param name="worker">The worker.</param>
        public PluginCommand(PluginCore worker) {
            this.worker = worker;
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description {
            get { return "Load, unload or clear plugins."; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name {
            get { return "plugin"; }
        }

        /// <summary>
        /// Gets the syntax.
        /// </summary>
        /// <value>
        /// The syntax.
        /// </value>
        public override string Syntax {
            get { return "plugin [load <path> {args}] [unload <name>] [clear]"; }
        }
        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void execute(string[] param) {
            // Only "clear", "load" and "unload" are handled; the argument pattern guarantees one
            // of them is present.
            if (param[0] == "clear") {
                int count = worker.ClearPlugins();

                RaiseLogged(
                    string.Format("{0} plugin(s) removed.",
                        count)
                    );
            }
            else if (param[0] == "load") {
                // The file is checked before loading so a missing path gets a short message
                // instead of a loader exception.
                bool fileExists = File.Exists(param[1]);
                if (fileExists) {
                    // Everything after the path is forwarded to the plugin; for "load a.dll x y"
                    // param has four entries and args becomes { "x", "y" }. With no extra
                    // arguments args is empty.
                    string[] args = new string[param.Length - 2];
                    System.Array.Copy(param, 2, args, 0, args.Length);

                    try {
                        // Only the four plugin exception types are caught and logged; any other
                        // exception propagates to the caller.
                        var addedPlugin = worker.AddPlugin(param[1], args);
                        RaiseLogged(string.Format("Plugin '{0}' v{1} added.",
                            addedPlugin.Name, addedPlugin.Version));
                    }
                    catch (PluginLoadException e) {
                        RaiseLogged(e.ToString());
                    }
                    catch (PluginExistingException e) {
                        RaiseLogged(e.ToString());
                    }
                    catch (PluginActivationException e) {
                        RaiseLogged(e.ToString());
                    }
                    catch (PluginInitializationException e) {
                        RaiseLogged(e.ToString());
                    }
                }
                else {
                    RaiseLogged("Invalid plugin file path");
                }
            }
            else if (param[0] == "unload") {
                // A false result means no plugin with that name was registered.
                bool success = worker.RemovePlugin(param[1]);
                if (success) {
                    RaiseLogged("Plugin removed.");
                }
                else {
                    RaiseLogged("Plugin not found");
                }
            }
        }

        /// <summary>
        /// Gets the required argument regex.
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public override string RequiredArgumentRegex {
            get {
                // "load" and "unload" must be followed by at least one more token, so param[1] is
                // present in those branches.
                return "(load .+|unload .+|clear)";
            }
        }
    }
}
