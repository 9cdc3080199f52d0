using System;
using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Core.Server;
using EmbeddedSensorCloud.Log;

namespace EmbeddedSensorCloud.Console.Commands {
    /// <summary>
    /// Command class to exit the system
    /// </summary>
    internal class ExitCommand : CommandBase {
        /// <summary>
        /// The worker
        /// </summary>
        private readonly ServerCore worker;
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitCommand"/> class
        /// </summary>
        /// <param name="worker">The worker.</param>
        public ExitCommand(ServerCore worker) {
            this.worker = worker;
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description {
            get { return "Close all resources and exit."; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name {
            get { return "exit"; }
        }

        /// <summary>
        /// Gets the syntax.
        /// </summary>
        /// <value>
        /// The syntax.
        /// </value>
        public override string Syntax {
            get { return "exit"; }
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void execute(string[] param) {
            // Stopping a server that is not listening is not an error on exit, so that case is
            // swallowed; any other server failure is only logged so the process still exits.
            try {
                worker.Stop();
            }
            catch (ServerNotListeningException) {

            }
            catch (ServerException e) {
                RaiseLogged(string.Format(
                    "Server stopping failed:{0}   * {1} *",
                    Environment.NewLine, e
                    )
                );
            }

            // Exit runs whether or not the stop succeeded, so the console always terminates with
            // code zero after this command.
            Environment.Exit(0);
        }

        /// <summary>
        /// Gets the required argument regex.
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public override string RequiredArgumentRegex {
            // An empty pattern means the exit command takes no required arguments.
            get { return ""; }
        }
    }
}
