using System.IO;
using System.Net;
using System.Net.Sockets;

namespace EmbeddedSensorCloud.Tests
{
	/// <summary>
	/// Finds the project's own build output, so that the tests run what the build made.
	/// </summary>
	internal static class Built
	{
		// The tests run from tests/bin/<configuration>/<framework>/.
		private static readonly DirectoryInfo output = new DirectoryInfo(System.AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

		public static readonly string Root = output.Parent.Parent.Parent.Parent.FullName;

		public static string Assembly(string folder, string name)
		{
			return Path.Combine(Root, folder, "bin", output.Parent.Name, output.Name, name + ".dll");
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static string NewFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
