/*
 * Builds an HTTP response in memory and writes it to a network stream. The status line and headers
 * are encoded as UTF-8, and the body bytes follow unchanged. Every response starts as HTTP/1.1
 * with text/html and Connection: close, and callers may change these through the properties before
 * Send.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;

namespace EmbeddedSensorCloud.HTTP
{
	public sealed class Response
	{
		private Version _version;
		private HttpStatusCode _status;

		private Dictionary<string, string> _headers;

		private byte[] _body;

		public Version Version { get => _version; set => _version = value; }
		public HttpStatusCode Status { get => _status; set => _status = value; }
		public Dictionary<string, string> Headers { get => _headers; set => _headers = value; }
		public byte[] Body { get => _body; set => _body = value; }

		public Response(string body, HttpStatusCode status = HttpStatusCode.OK) : this(status)
		{
			// A null or whitespace-only body leaves Body null, so no Content-Length is written.
			// Text is encoded with Encoding.Default.
			if (!string.IsNullOrWhiteSpace(body))
			{
				Body = Encoding.Default.GetBytes(body);
			}
		}

		public Response(HttpStatusCode status = HttpStatusCode.OK)
		{
			Headers = new Dictionary<string, string>();
			Version = System.Net.HttpVersion.Version11;
			Status = status;

			Headers["Content-Type"] = "text/html";
			Headers["Connection"] = "close";
		}

		public byte[] ToResponseOutput()
		{
			StringBuilder output = new StringBuilder();
			// The reason phrase is the enum name, so 404 gives "HTTP/1.1 404 NotFound". Line ends
			// follow Environment.NewLine.
			output.AppendFormat("HTTP/{0}.{1} {2} {3}{4}", Version.Major, Version.Minor, (int)Status, Status.ToString(), Environment.NewLine);


			foreach (var header in Headers)
			{
				output.AppendFormat("{0}: {1}{2}", header.Key.ToString(), header.Value.ToString(), Environment.NewLine);
			}
			// A Content-Length set by the caller is kept. Otherwise it is the byte length of Body.
			if (!Headers.ContainsKey("Content-Length") && Body != null)
			{
				output.AppendFormat("Content-Length: {0}{1}", Body.Length, Environment.NewLine);
			}

			output.AppendLine();

			var outputBytes = Encoding.UTF8.GetBytes(output.ToString());
			if (Body == null)
			{
				return outputBytes;
			}
			return Combine(outputBytes, Body);
		}

		byte[] Combine(byte[] a, byte[] b)
		{
			byte[] c = new byte[a.Length + b.Length];
			System.Buffer.BlockCopy(a, 0, c, 0, a.Length);
			System.Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
			return c;
		}
		public void Send(NetworkStream stream)
		{
			var output = this.ToResponseOutput();

			BinaryWriter binaryWriter = new BinaryWriter(stream);
			// Writes the raw bytes with no length prefix.
			binaryWriter.Write(output);
			binaryWriter.Flush();
		}
	}
}
