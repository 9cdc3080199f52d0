using System;
using System.Net;
using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Core.Server;

namespace EmbeddedSensorCloud.Console.Commands {
    /// <summary>
    /// Command line to control the webserver
    /// </summary>
    public class ServerCommand : CommandBase {
        /// <summary>
        /// The worker
        /// </summary>
        private readonly ServerCore worker;
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerCommand"/> class
        /// </summary>
        /// <param name="worker">The worker.</param>
        public ServerCommand(ServerCore worker) {
            this.worker = worker;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void execute(string[] param) {
            if (param[0] == "on") {
                // Defaults of any address and port 8080 apply when "on" is given without an ip or
                // port.
                int port = 8080;
                IPAddress ip = IPAddress.Any;
                if (param.Length >= 2) {
                    // TryParse sets ip to null on failure, so the default must be restored before
                    // it is used.
                    if (!IPAddress.TryParse(param[1], out ip)) {
                        ip = IPAddress.Any;
                        RaiseLogged("Wrong ip address. Using default ip: " + ip);
                    }
                }
                // The port is only read when an ip is also given, since arguments are positional:
                // "server on 9000" treats 9000 as an ip.
                if (param.Length >= 3) {
                    // Only the number format is checked here; an out-of-range value such as 70000
                    // is passed to Start unchanged.
                    if (!int.TryParse(param[2], out port)) {
                        port = 8080;
                        RaiseLogged("Wrong port. Using default port: " + port);
                    }
                }

                try {
                    this.worker.Start(ip, port);
                    RaiseLogged(
                        string.Format("Server started listening on {0}:{1}.",
                            worker.IP, worker.Port));
                }
                catch (ServerException e) {
                    RaiseLogged(e.ToString());
                }
                catch (ArgumentOutOfRangeException e) {
                    RaiseLogged(e.Message);
                }
            }
            else if (param[0] == "off") {
                try {
                    this.worker.Stop();
                    RaiseLogged(string.Format("Server stopped listening on {0}:{1}.",
                        worker.IP, worker.Port));
                }
                catch (ServerNotListeningException e) {
                    RaiseLogged(e.ToString());
                }
                catch (ServerException e) {
                    RaiseLogged(e.ToString());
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
            get { return "Starts or stops the webserver"; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name {
            get { return "server"; }
        }

        /// <summary>
        /// Gets the syntax.
        /// </summary>
        /// <value>
        /// The syntax.
        /// </value>
        public override string Syntax {
            get { return "server [on {<ip>} {<port>}] [off]"; }
        }

        /// <summary>
        /// Gets the required argument regex.
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public override string RequiredArgumentRegex {
            get {
                // Only the first word is constrained; the optional ip and port after "on" are
                // parsed leniently in execute.
                return "(on( .+)?|off)";
            }
        }
    }
}
