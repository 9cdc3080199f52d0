using System.Collections.Generic;
using System.IO;
using System.Linq;

using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Log;

namespace EmbeddedSensorCloud.Console.Commands {
    /// <summary>
    /// Command class to set up file logging
    /// </summary>
    public class LogFileCommand : CommandBase {
        /// <summary>
        /// The loggers
        /// </summary>
        private readonly List<LogBase> loggers;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EmbeddedSensorCloud.Console.Commands.LogFileCommand"/> class
        /// </summary>
        /// <param name="loggers">The loggers.</param>
        public LogFileCommand(List<LogBase> loggers) {
            this.loggers = loggers;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void execute(string[] param) {
            // Arguments are matched case-sensitively, so "Off" or "ON" falls through both branches
            // and does nothing.
            if (param[0] == "off") {
                // Removes every file logger, not just one, so any duplicates are dropped together;
                // a count of zero means none was active.
                int count = loggers.RemoveAll(T => T is FileLog);
                if (count == 0) {
                    RaiseLogged("No file logger currently on.");
                }
                else {
                    RaiseLogged("File logger off.");
                }
            }
            else if (param[0] == "on") {
                // At most one file logger is added by this command; a second "on" is refused until
                // "off" is issued.
                if (!loggers.Any(L => L is FileLog)) {
                    try {
                        // Writing an empty file both checks that the path is writable and
                        // truncates any earlier contents before the logger is attached.
                        File.WriteAllText(param[1], "");
                    }
                    catch {
                        RaiseLogged("Invalid log path."); return;
                    }
                    loggers.Add(new FileLog(param[1]));
                    RaiseLogged("File logger on.");
                }
                else {
                    RaiseLogged("File logger already on.");
                }
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description {
            get { return "Enable or disable file logging."; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name {
            get { return "logfile"; }
        }

        /// <summary>
        /// Gets the syntax.
        /// </summary>
        /// <value>
        /// The syntax.
        /// </value>
        public override string Syntax {
            get { return string.Format("{0} [on <filepath>] [off]", Name); }
        }
        public override string RequiredArgumentRegex {
            // Requires "on" to be followed by a path, so param[1] exists whenever the "on" branch
            // runs.
            get { return "(on .+|off)"; }
        }
    }
}
