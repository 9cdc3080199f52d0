using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using EmbeddedSensorCloud.Core.Plugin;
using EmbeddedSensorCloud.HTTP;
using EmbeddedSensorCloud.Plugin;
using Xunit;

namespace EmbeddedSensorCloud.Tests
{
	public class NavigationTests
	{
		/// <summary>
		/// Nodes 1 and 3 hold the same address with the tags in either order. Node 2 has no tags,
		/// node 4 has a street but no city, and node 5 has another street. Way 6 spells the street
		/// in another case.
		/// </summary>
		private const string Map = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<osm version=""0.6"">
 <node id=""1"" lat=""48.2"" lon=""16.3"">
  <tag k=""addr:city"" v=""Wien""/>
  <tag k=""addr:street"" v=""Hauptstraße""/>
 </node>
 <node id=""2"" lat=""48.2"" lon=""16.3""/>
 <node id=""3"" lat=""48.2"" lon=""16.3"">
  <tag k=""addr:street"" v=""Hauptstraße""/>
  <tag k=""addr:city"" v=""Wien""/>
 </node>
 <node id=""4"" lat=""47.1"" lon=""15.4"">
  <tag k=""addr:street"" v=""Hauptstraße""/>
 </node>
 <node id=""5"" lat=""47.1"" lon=""15.4"">
  <tag k=""addr:city"" v=""Linz""/>
  <tag k=""addr:street"" v=""Landstraße""/>
 </node>
 <way id=""6"">
  <nd ref=""4""/>
  <tag k=""addr:city"" v=""Graz""/>
  <tag k=""addr:street"" v=""HauptStraße""/>
 </way>
</osm>";

		private static string Respond(IPlugin plugin, string url, Dictionary<string, string> args = null)
		{
			var request = new Request("GET", url, HttpVersion.Version11, new Dictionary<string, string>(), args);
			Assert.True(plugin.IsResponseable(request), url);
			return Encoding.UTF8.GetString(plugin.Respond(request).Body);
		}

		[Fact]
		public void AnswersThePromptTheSearchAndTheReloadFromTheMapInTheHomeFolder()
		{
			string home = Built.NewFolder();
			Directory.CreateDirectory(Path.Combine(home, "FH"));
			File.WriteAllText(Path.Combine(home, "FH", "test.xml"), Map);
			string oldHome = Environment.GetEnvironmentVariable("HOME");
			// HOME is process-wide, so it is restored in finally.
			Environment.SetEnvironmentVariable("HOME", home);
			try
			{
				IPlugin plugin = new PluginCore().AddPlugin(Built.Assembly("EmbeddedSensorCloud.Plugin.Navigation", "EmbeddedSensorCloud.Plugin.Navigation")).Instance;

				string prompt = Respond(plugin, "/Navi");
				Assert.Contains("Enter a street to search for...", prompt);
				Assert.Contains("name=\"street\"", prompt);

				// The search ignores case. Wien shows once for two nodes, node 4 adds nothing
				// without a city, and the way adds Graz.
				string found = Respond(plugin, "/Navi", new Dictionary<string, string> { { "street", "hauptstraße" } });
				Assert.Contains("<td>Wien<br />Graz<br /></td>", found);
				Assert.Contains("<td>No city has this street.<br /></td>", Respond(plugin, "/Navi", new Dictionary<string, string> { { "street", "Ringstraße" } }));

				// The path's case does not matter. The reload lists element names in document
				// order.
				Assert.Contains("<td>osm<br />node<br />tag<br />tag<br />node<br />node<br />", Respond(plugin, "/navi/Reload"));
				// Other paths under /Navi are still claimed and answer an error page.
				Assert.Equal("<h1>Wrong Navi URL</h1>", Respond(plugin, "/Navi/other"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("HOME", oldHome);
			}
		}

		[Fact]
		public void TheParserEndsASelfClosingElement()
		{
			string file = Path.Combine(Built.NewFolder(), "map.xml");
			File.WriteAllText(file, "<osm><node id=\"2\"/><way><nd ref=\"2\"/></way></osm>");
			var events = new List<string>();
			var parser = Plugin.Navigation.SaxParser.Create(file);
			parser.StartElement = (name, attributes) => events.Add("<" + name);
			parser.EndElement = name => events.Add(name + ">");
			parser.StartParsing();

			// A self-closing element raises its end event right after its start.
			Assert.Equal(new[] { "<osm", "<node", "node>", "<way", "<nd", "nd>", "way>", "osm>" }, events);
		}
	}
}
