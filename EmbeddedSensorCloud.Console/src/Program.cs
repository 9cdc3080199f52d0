/*
 * Runs a console host that sets up loggers, a plugin set and a server core, then executes text
 * commands: first each line of a file named by the first argument, then lines typed on standard
 * input. The server core hands each client's stream and parsed request to
 * clientListener_NewClient, which lets exactly one accepting plugin answer and otherwise sends an
 * error status. Server status events and the commands' log messages all go through WriteToLoggers,
 * which timestamps each line and redraws the "Command: " prompt around console output. All of this
 * state lives in static fields shared by the handlers.
 */
using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Console.Commands;
using EmbeddedSensorCloud.Core.Plugin;
using EmbeddedSensorCloud.Core.Server;
using EmbeddedSensorCloud.HTTP;
using EmbeddedSensorCloud.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace EmbeddedSensorCloud.Console
{
    internal class Program
    {
        /// <summary>
        /// The same list instance is handed to LogFileCommand, so whatever that command does to it
        /// is what WriteToLoggers iterates.
        /// </summary>
        private static List<LogBase> loggers;

        private static PluginCore pluginCore;

        private static ServerCore serverCore;

        private static void Main(string[] args)
        {
            loggers = new List<LogBase>();
            loggers.Add(new ConsoleLog());

            pluginCore = new PluginCore();

            // The request handler reads pluginCore, which is why that field is created first.
            serverCore = new ServerCore(clientListener_NewClient);
            serverCore.ServerStatusChanged += LogServerStatus;

            System.Console.CancelKeyPress += Console_CancelKeyPress;

            List<CommandBase> cli = new List<CommandBase>();

            // Logged is a static event, so log messages from every command go through
            // WriteToLoggers.
            CommandBase.Logged += new CommandBase.LogEventHandler(e => WriteToLoggers(e));

            // Order matters: ReadCommand runs the first command whose CanExecute accepts the line,
            // so an earlier entry wins when several match.
            cli.Add(new LogFileCommand(loggers));
            cli.Add(new ServerCommand(serverCore));
            cli.Add(new PluginCommand(pluginCore));
            cli.Add(new ExitCommand(serverCore));

            System.Console.WriteLine("EmbeddedSensorCloud Server [Version 1.0.1234]");
            System.Console.WriteLine("(c) 2013 Alex Muster & Jo Beispiel. All rights reserved.");
            System.Console.WriteLine();
            System.Console.Write("Command: ");

            string[] commands;
            string command;

            // A missing or absent script file is skipped without a message, and only the
            // interactive loop runs.
            if (args.Length > 0 && File.Exists(args[0]))
            {
                commands = File.ReadAllLines(args[0]);

                foreach (string c in commands)
                    ReadCommand(cli, c);
            }
            // ReadLine gives null at the end of the input, which ends the console.
            while ((command = System.Console.ReadLine()) != null)
            {
                ReadCommand(cli, command);
            }
        }

        private static void ReadCommand(IEnumerable<CommandBase> cmdList, string command)
        {
            CommandBase execC = cmdList.FirstOrDefault(C => C.CanExecute(command));

            if (execC != null)
                execC.Execute(command);
            else
            {
                // Aggregate starts from the header and appends each command's string form on a new
                // line, so four commands give five lines of output.
                string outputString = cmdList.Aggregate("Unknown command. Available commands:",
                    (current, next) => current + Environment.NewLine + next);

                System.Console.WriteLine(outputString);
            }

            // Returning to column 0 makes the new prompt start at the beginning of the current
            // line.
            System.Console.SetCursorPosition(0, System.Console.CursorTop);
            System.Console.Write("Command: ");
        }

        /// <summary>
        /// The argument is dynamic so IP, Port and Url are resolved at run time. An unrecognised
        /// event type leaves the message empty, and only the timestamp prefix is logged.
        /// </summary>
        private static void LogServerStatus(dynamic e)
        {
            string message = string.Empty;

            if (e is ClientOpenedEventArgs)
                message = "Client connected on Endpoint " + e.IP + ":" + e.Port;
            else if (e is ClientClosedEventArgs)
                message = "Client closed on Endpoint " + e.IP + ":" + e.Port;
            else if (e is RespondedEventArgs)
                message = "Response sent";
            else if (e is RequestParsedEventArgs)
                message = "Request " + e.Url + " parsed.";
            else if (e is RequestParsingFailedEventArgs)
                message = "Request parsing failed.";

            WriteToLoggers(message);
        }

        private static void WriteToLoggers(string message)
        {
            // Prefixes the local time in 24-hour HH:mm:ss form, followed by " - " and the text.
            message = string.Format("{0} - {1}", DateTime.Now.ToString("HH:mm:ss"), message);

            foreach (LogBase l in loggers)
            {
                // The carriage return moves to the line start so the log line covers the pending
                // "Command: " prompt, and the prompt is written again after it.
                if (l is ConsoleLog)
                    System.Console.Write("\r");

                l.WriteLine(message);

                if (l is ConsoleLog)
                    System.Console.Write("Command: ");
            }
        }

        /// <summary>
        /// Stops the server, if it is listening, before exiting the process.
        /// </summary>
        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            if (serverCore.Listening)
                serverCore.Stop();
            Environment.Exit(0);
        }

        private static void clientListener_NewClient(NetworkStream stream, Request request)
        {
            // Filter plugins to get all suitable plugins for the given request
            var suitablePlugins = new List<AvailablePlugin>();
            // A plugin whose IsResponseable throws is treated as unsuitable instead of failing the
            // request.
            foreach (var p in pluginCore.Plugins)
            {
                try
                {
                    if (p.Instance.IsResponseable(request))
                    {
                        suitablePlugins.Add(p);
                    }
                }
                catch
                {
                    // Catch plugin.IsResponseable errors
                }
            }

            int suitablePluginsCount = suitablePlugins.Count();

            Response response = null;

            // Two or more matches are treated as ambiguous, and a 500 is sent rather than picking
            // one plugin.
            if (suitablePluginsCount > 1)
            {
                WriteToLoggers(String.Format("Too many plugins suitable for handling the request '{0}'.", request.Url));

                response = new Response(HttpStatusCode.InternalServerError);
            }
            else if (suitablePluginsCount == 1)
            {
                // Get the first plugin (should be the only one)
                var plugin = suitablePlugins.First();

                try
                {
                    response = plugin.Instance.Respond(request);

                    // A null result is turned into an exception so the catch block logs the
                    // failure and replaces it with a 500.
                    if (response == null)
                    {
                        throw new ArgumentNullException();
                    }

                    WriteToLoggers(String.Format("Plugin '{0}' v{1} executed.", plugin.Name, plugin.Version));
                }
                catch (Exception e)
                {
                    WriteToLoggers(String.Format("Plugin '{0}' v{1} execution failed:{2}   * {3} *", plugin.Name, plugin.Version, Environment.NewLine, e.Message));

                    response = new Response(HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                WriteToLoggers(String.Format("No suitable plugin found for handling the request '{0}'.", request.Url));

                response = new Response(HttpStatusCode.NotFound);
            }

            // Each of the three branches above assigns a response before it is sent on the
            // client's stream.
            response.Send(stream);

            // Reports the send through the same path as server status events, so "Response sent"
            // gets logged.
            LogServerStatus(new RespondedEventArgs());
        }
    }
}
