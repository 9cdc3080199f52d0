using System;
using System.Collections.Generic;
using System.IO;
using EmbeddedSensorCloud.Command;
using EmbeddedSensorCloud.Console.Commands;
using EmbeddedSensorCloud.Core.Plugin;
using EmbeddedSensorCloud.Core.Server;
using EmbeddedSensorCloud.Log;
using Xunit;

namespace EmbeddedSensorCloud.Tests
{
	/// <summary>
	/// CommandBase.Logged is static, so every test that runs a command stays in this class.
	/// </summary>
	public class CommandTests : IDisposable
	{
		private readonly List<string> logged = new List<string>();

		public CommandTests()
		{
			// xUnit makes a new instance per test, so each test adds its own handler and Dispose
			// removes it. Handlers therefore never pile up on the static event.
			CommandBase.Logged += Log;
		}

		public void Dispose()
		{
			CommandBase.Logged -= Log;
		}

		private void Log(string message)
		{
			logged.Add(message);
		}

		private string Run(CommandBase command, string line)
		{
			// Fails here if the line does not match, instead of silently running nothing.
			Assert.True(command.CanExecute(line), line);
			// Cleared first so only this command's messages are returned, one per line.
			logged.Clear();
			command.Execute(line);
			return string.Join(Environment.NewLine, logged);
		}

		[Fact]
		public void CanExecuteTakesTheNameInAnyCaseAndTheWholeLineByPattern()
		{
			// Only a whole line matching the pattern counts. A missing or extra word, or a longer
			// name, is refused, while the case of the name does not matter.
			var server = new ServerCommand(new ServerCore(null));

			Assert.True(server.CanExecute("SERVER Off"));
			Assert.True(server.CanExecute("server on 127.0.0.1 8090"));
			Assert.False(server.CanExecute("server"));
			Assert.False(server.CanExecute("server start"));
			Assert.False(server.CanExecute("servers off"));
			Assert.False(server.CanExecute("server off now"));
			Assert.False(server.CanExecute(" "));
			Assert.False(server.CanExecute(null));
		}

		[Fact]
		public void QuotedTextIsOneArgument()
		{
			string folder = Path.Combine(Built.NewFolder(), "with space");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, "log.txt");

			// The path holds a space, so it only arrives as one argument because of the quotes.
			Assert.Equal("File logger on.", Run(new LogFileCommand(new List<LogBase>()), "logfile on \"" + path + "\""));
			Assert.True(File.Exists(path));
		}

		[Fact]
		public void LogFileCommandReportsItsErrors()
		{
			var command = new LogFileCommand(new List<LogBase>());

			Assert.Equal("No file logger currently on.", Run(command, "logfile off"));
			// The parent folder does not exist and is not created.
			Assert.Equal("Invalid log path.", Run(command, "logfile on " + Path.Combine(Built.NewFolder(), "missing", "log.txt")));
			Assert.Equal("File logger on.", Run(command, "logfile on " + Path.Combine(Built.NewFolder(), "log.txt")));
			// A second logger is refused while one is on, even for a different file.
			Assert.Equal("File logger already on.", Run(command, "logfile on " + Path.Combine(Built.NewFolder(), "other.txt")));
			Assert.Equal("File logger off.", Run(command, "logfile off"));
		}

		[Fact]
		public void PluginCommandReportsItsErrors()
		{
			var command = new PluginCommand(new PluginCore());
			string plugin = Built.Assembly("EmbeddedSensorCloud.Plugin.StaticFile", "EmbeddedSensorCloud.Plugin.StaticFile");
			string notAssembly = Path.Combine(Built.NewFolder(), "plain.dll");
			File.WriteAllText(notAssembly, "no assembly");

			// A path that does not exist and an existing file that is no assembly give different
			// messages.
			Assert.Equal("Invalid plugin file path", Run(command, "plugin load " + notAssembly + ".missing"));
			Assert.StartsWith("Plugin loading failed:", Run(command, "plugin load " + notAssembly));
			// Without a folder argument activation fails. With a folder that does not exist,
			// initialization fails.
			Assert.StartsWith("Activation of plugin", Run(command, "plugin load " + plugin));
			Assert.StartsWith("Initialization of plugin", Run(command, "plugin load " + plugin + " " + Path.Combine(Built.NewFolder(), "missing")));
			Assert.Equal("Plugin 'EmbeddedSensorCloud.Plugin.StaticFile' v1.0.0.0 added.", Run(command, "plugin load " + plugin + " " + Built.NewFolder()));
			// A second load of the same plug-in is refused by its name.
			Assert.EndsWith("already exists.", Run(command, "plugin load " + plugin + " " + Built.NewFolder()));
			Assert.Equal("Plugin not found", Run(command, "plugin unload Unknown"));
			Assert.Equal("Plugin removed.", Run(command, "plugin unload EmbeddedSensorCloud.Plugin.StaticFile"));
			// Loaded again so that clear has exactly one plug-in to remove.
			Run(command, "plugin load " + plugin + " " + Built.NewFolder());
			Assert.Equal("1 plugin(s) removed.", Run(command, "plugin clear"));
		}

		[Fact]
		public void ServerCommandReportsItsErrors()
		{
			var command = new ServerCommand(new ServerCore(null));
			int port = Built.FreePort();

			Assert.StartsWith("Starting server failed", Run(command, "server on 192.0.2.1 " + port));
			Assert.Equal("Server is not listening", Run(command, "server off"));
			Assert.Contains("Port must be between [1, 65535]", Run(command, "server on 127.0.0.1 70000"));
			Assert.Equal("Wrong ip address. Using default ip: 0.0.0.0" + Environment.NewLine + "Server started listening on 0.0.0.0:" + port + ".",
				Run(command, "server on nonsense " + port));
			Assert.Equal("Server stopped listening on 0.0.0.0:" + port + ".", Run(command, "server off"));
		}
	}
}
