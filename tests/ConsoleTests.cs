using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EmbeddedSensorCloud.Tests
{
	/// <summary>
	/// Runs the built console as its own process, with a file of commands as its argument.
	/// </summary>
	public class ConsoleTests
	{
		private readonly StringBuilder output = new StringBuilder();

		/// <summary>
		/// The commands go in as a file argument, while standard input stays redirected so more
		/// commands can be typed later.
		/// </summary>
		private Process Start(params string[] commands)
		{
			string file = Path.Combine(Built.NewFolder(), "commands.txt");
			File.WriteAllLines(file, commands);
			var start = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			start.ArgumentList.Add(Built.Assembly("EmbeddedSensorCloud.Console", "EmbeddedSensorCloud.Console"));
			start.ArgumentList.Add(file);
			// The Navigation plug-in finds no map file in this home folder.
			start.Environment["HOME"] = Built.NewFolder();
			var console = Process.Start(start);
			// Output arrives on another thread while WaitFor reads it, so both sides lock the
			// builder.
			console.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
			console.BeginOutputReadLine();
			return console;
		}

		private void WaitFor(string text)
		{
			var watch = Stopwatch.StartNew();
			// Polls every 50 ms for up to 30 seconds. A failure shows all output seen so far.
			while (!Output.Contains(text))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "No '" + text + "' in: " + Output);
				Thread.Sleep(50);
			}
		}

		private string Output
		{
			get { lock (output) { return output.ToString(); } }
		}

		private static void Exited(Process console)
		{
			// The console must exit within 10 seconds with exit code 0.
			Assert.True(console.WaitForExit(10000), "The console did not exit.");
			Assert.Equal(0, console.ExitCode);
		}

		[Fact]
		public async Task ServesThroughThePluginsLogsToAFileAndExits()
		{
			string www = Built.NewFolder();
			File.WriteAllText(Path.Combine(www, "index.html"), "<h1>index</h1>");
			File.WriteAllText(Path.Combine(www, "style.css"), "body { }");
			File.WriteAllText(Path.Combine(www, "Navi.html"), "claimed by both plug-ins");
			string log = Path.Combine(Built.NewFolder(), "server.log");
			int port = Built.FreePort();
			// Taken before the plug-ins load, to tell a fresh reading from old rows in the table.
			DateTime loading = DateTime.Now;

			using (var console = Start(
				"logfile on " + log,
				"server on 127.0.0.1 " + port,
				"plugin load " + Built.Assembly("EmbeddedSensorCloud.Plugin.StaticFile", "EmbeddedSensorCloud.Plugin.StaticFile") + " " + www,
				"plugin load " + Built.Assembly("EmbeddedSensorCloud.Plugin.Navigation", "EmbeddedSensorCloud.Plugin.Navigation"),
				"plugin load " + Built.Assembly("EmbeddedSensorCloud.Plugin.Temperature", "EmbeddedSensorCloud.Plugin.Temperature") + " " + TemperatureTests.Arguments))
			{
				try
				{
					// Commands run in order, so once the last plug-in is added the server is
					// listening and all plug-ins are loaded.
					WaitFor("Plugin 'EmbeddedSensorCloud.Plugin.Temperature' v1.0.0.0 added.");
					using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) })
					{
						var file = await client.GetAsync("/style.css");
						Assert.Equal(HttpStatusCode.OK, file.StatusCode);
						Assert.Equal("text/css", file.Content.Headers.ContentType.MediaType);
						Assert.Equal("body { }", await file.Content.ReadAsStringAsync());

						Assert.Equal("<h1>index</h1>", await client.GetStringAsync("/"));
						Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/missing.html")).StatusCode);
						// Both plug-ins claim this file, and the request answers 500.
						Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/Navi.html")).StatusCode);
						// With no map file in the home folder, the reload answers 500.
						Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/Navi/reload")).StatusCode);

						// The timer writes its first reading on a pool thread as the plug-in is loaded.
						var watch = Stopwatch.StartNew();
						Match newest;
						// Repeats until the newest shown reading is no older than one second
						// before loading. The second of slack covers the whole seconds the page
						// shows.
						while (!(newest = Regex.Match(await client.GetStringAsync("/GetTemperature"), @"<li><b>([0-9.: ]+):</b>")).Success
							|| DateTime.ParseExact(newest.Groups[1].Value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) < loading.AddSeconds(-1))
						{
							Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "No new reading.");
							await Task.Delay(100);
						}
					}

					console.StandardInput.WriteLine("bogus");
					// An unknown command prints the list of commands. Only its first entry is
					// waited for.
					WaitFor("Unknown command. Available commands:" + Environment.NewLine + "   logfile [on <filepath>] [off]  Enable or disable file logging.");
					console.StandardInput.WriteLine("exit");
					Exited(console);
				}
				finally
				{
					// Kills the console if an assertion failed before it exited, so no process is
					// left running.
					if (!console.HasExited) { console.Kill(); }
				}
			}

			// Read only after the console has exited.
			string logged = File.ReadAllText(log);
			Assert.Contains("Server started listening on 127.0.0.1:" + port + ".", logged);
			foreach (string step in new[] { "Client connected on Endpoint 127.0.0.1:", "Request /style.css parsed.",
				"Plugin 'EmbeddedSensorCloud.Plugin.StaticFile' v1.0.0.0 executed.", "Response sent", "Client closed on Endpoint 127.0.0.1:" })
			{
				// Every log entry starts with the time as hh:mm:ss and " - ".
				Assert.Matches(@"\d\d:\d\d:\d\d - " + Regex.Escape(step), logged);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CtrlCStopsTheServerAndExits(bool listening)
		{
			using (var console = Start(listening ? "server on 127.0.0.1 " + Built.FreePort() : "server off"))
			{
				try
				{
					WaitFor(listening ? "Server started listening" : "Server is not listening");
					// Sends SIGINT through the kill command. The console must exit with 0 whether
					// or not the server was listening.
					Process.Start("kill", "-INT " + console.Id).WaitForExit();
					Exited(console);
				}
				finally
				{
					if (!console.HasExited) { console.Kill(); }
				}
			}
		}
	}
}
