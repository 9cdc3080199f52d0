using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EmbeddedSensorCloud.Core.Server;
using EmbeddedSensorCloud.HTTP;
using Xunit;

namespace EmbeddedSensorCloud.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Sends the raw text over a loopback connection and parses it where the server would.
		/// </summary>
		private static Request Parse(string raw)
		{
			// Port 0 lets the system pick a free port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
					byte[] bytes = Encoding.UTF8.GetBytes(raw);
					// All bytes are written before accepting. They wait in the socket buffer, so
					// Parse on this same thread does not block.
					client.GetStream().Write(bytes, 0, bytes.Length);
					using (var server = listener.AcceptTcpClient())
					{
						return Request.Parse(server.GetStream());
					}
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void ParseReadsTheRequestLineHeadersAndQuery()
		{
			// The method is upper-cased and the query is cut from Url. %C3%9F decodes as UTF-8 to
			// "ß", and "flag" without '=' is dropped.
			var request = Parse("get /Navi?street=Haupt%20Stra%C3%9Fe&flag&x=1 HTTP/1.1\r\nHost: localhost\r\nAccept:  text/html\r\n\r\n");

			Assert.Equal("GET", request.Method);
			Assert.Equal("/Navi", request.Url);
			Assert.Equal(HttpVersion.Version11, request.Version);
			Assert.Equal("localhost", request.Headers["Host"]);
			Assert.Equal("text/html", request.Headers["Accept"]);
			Assert.Equal(new Dictionary<string, string> { { "street", "Haupt Straße" }, { "x", "1" } }, request.Args);
		}

		[Fact]
		public void ParseReadsThePostBodyByContentLength()
		{
			// Only the 9 characters "a=1&b=x+y" are read, and "TRAILING" stays unread. '+' decodes
			// to a space.
			var request = Parse("POST /form HTTP/1.0\r\nContent-Length: 9\r\n\r\na=1&b=x+yTRAILING");

			Assert.Equal("/form", request.Url);
			Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }, request.Args);
			// A POST without Content-Length is refused.
			Assert.ThrowsAny<System.Exception>(() => Parse("POST /form HTTP/1.1\r\n\r\nb=2"));
		}

		[Fact]
		public void ParseRefusesABadRequestLine()
		{
			Assert.ThrowsAny<System.Exception>(() => Parse("GET /only-two-words\r\n\r\n"));
		}

		[Fact]
		public void ASecondStartIsRefused()
		{
			var server = new ServerCore(null);
			int port = Built.FreePort();
			server.Start(IPAddress.Loopback, port);
			try
			{
				// The same port reports PortAlreadyInUseException. Any other port reports
				// ServerAlreadyListeningException.
				Assert.Throws<PortAlreadyInUseException>(() => server.Start(IPAddress.Loopback, port));
				Assert.Throws<ServerAlreadyListeningException>(() => server.Start(IPAddress.Loopback, Built.FreePort()));
			}
			finally
			{
				server.Stop();
			}
			Assert.False(server.Listening);
		}

		[Fact]
		public void AFailingClientActionClosesOnlyThatClient()
		{
			// Every request makes the handler throw.
			var server = new ServerCore((stream, request) => { throw new IOException("The client has gone."); });
			int port = Built.FreePort();
			server.Start(IPAddress.Loopback, port);
			try
			{
				// The second client shows the server still accepts after the first one failed.
				for (int client = 0; client < 2; client++)
				{
					using (var connection = new TcpClient())
					{
						connection.Connect(IPAddress.Loopback, port);
						connection.ReceiveTimeout = 10000;
						byte[] bytes = Encoding.UTF8.GetBytes("GET / HTTP/1.1\r\n\r\n");
						connection.GetStream().Write(bytes, 0, bytes.Length);
						// Read returning 0 means the server closed the connection without an
						// answer. The receive timeout turns a hang into a failure.
						Assert.Equal(0, connection.GetStream().Read(new byte[1], 0, 1));
					}
				}
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void StaticFileClaimsNoPathOutsideItsFolderNorAnUnknownType()
		{
			string parent = Built.NewFolder();
			string www = Path.Combine(parent, "www");
			Directory.CreateDirectory(www);
			// "www2" starts with the same text as "www", so a plain prefix test on the path would
			// accept it.
			Directory.CreateDirectory(www + "2");
			File.WriteAllText(Path.Combine(parent, "secret.html"), "secret");
			File.WriteAllText(Path.Combine(www + "2", "secret.html"), "secret");
			File.WriteAllText(Path.Combine(www, "page.html"), "page");
			File.WriteAllText(Path.Combine(www, "data.bin"), "data");
			var plugin = new Plugin.StaticFile.Program(www);
			plugin.Initialize();

			Assert.True(plugin.IsResponseable(new Request("GET", "/page.html", HttpVersion.Version11, null)));
			Assert.False(plugin.IsResponseable(new Request("GET", "/../secret.html", HttpVersion.Version11, null)));
			Assert.False(plugin.IsResponseable(new Request("GET", "/../www2/secret.html", HttpVersion.Version11, null)));
			// The file exists, but its extension has no known content type.
			Assert.False(plugin.IsResponseable(new Request("GET", "/data.bin", HttpVersion.Version11, null)));
		}
	}
}
