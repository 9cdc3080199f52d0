/*
 * Reads one HTTP request from a network stream: the request line, the headers up to the first
 * blank line, and for POST a body whose size comes from Content-Length. The path is kept without
 * its query. The query and the POST body are merged and parsed together into Args through Helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace EmbeddedSensorCloud.HTTP
{
	public sealed class Request
	{
		public readonly string Method;
		public readonly string Url;
		public readonly Version Version;
		public readonly Dictionary<string, string> Args;
		public readonly Dictionary<string, string> Headers;

		public Request(string method, string url, Version version, Dictionary<string, string> headers, Dictionary<string, string> args = null)
		{
			Method = method;
			Url = url;
			Version = version;
			Headers = headers;
			Args = args ?? new Dictionary<string, string>();
		}

		public static Request Parse(NetworkStream inputStream)
		{
			StreamReader streamReader = new StreamReader(inputStream);
			var startHTTPLine = streamReader.ReadLine();

			// The line must split on single spaces into exactly three parts, so a doubled space
			// also fails.
			string[] httpLine = startHTTPLine.Split(' ');
			if (httpLine.Length != 3)
			{
				throw new Exception("Invalid http request line: " + startHTTPLine);
			}
			string httpMethod = httpLine[0].ToUpper();
			// Url drops the query, but the full target in httpLine[1] is still used for the
			// arguments below.
			string applicationUrl = Helper.ToUrlWithoutArguments(httpLine[1]);
			Version httpVersion = Helper.ToHTTPVersion(httpLine[2]);

			var headers = new Dictionary<string, string>();
			string line;

			while ((line = streamReader.ReadLine()) != null)
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					break;
				}

				try
				{
					var keyValuePairHTTP = Helper.ToHeader(line);
					headers[keyValuePairHTTP.Key] = keyValuePairHTTP.Value;
				}
				catch
				{
					// A header line without a usable colon is skipped, and a repeated name keeps
					// its last value.
					continue;
				}
			}
			var argsUrl = httpLine[1];
			if (httpMethod == "POST")
			{
				if (!headers.ContainsKey("Content-Length"))
				{
					throw new Exception("Invalid POST request! Content-Length header missing");
				}
				// The key must match "Content-Length" exactly. A value that is not an integer
				// leaves the body unread and adds no arguments.
				if (int.TryParse(headers["Content-Length"], out int length))
				{
					if (length < 0)
					{
						throw new Exception("Invalid POST request! Content-Length header invalid");
					}
					var data = new StringBuilder();
					var buffer = new char[Math.Min(length, 4096)];
					int remaining = length;
					while (remaining > 0)
					{
						// StreamReader counts decoded characters, so length is taken as
						// characters. If the stream ends early, whatever was read is kept.
						int read = streamReader.Read(buffer, 0, Math.Min(buffer.Length, remaining));
						if (read <= 0)
						{
							break;
						}
						data.Append(buffer, 0, read);
						remaining -= read;
					}
					// The body is appended as more query arguments, so target "/x?a=1" and body
					// "b=2" give "/x?a=1&b=2".
					argsUrl += (argsUrl.Contains("?") ? "&" : "?") + data.ToString();
				}
			}

			var arguments = Helper.ToArguments(argsUrl);

			return new Request(httpMethod, applicationUrl, httpVersion, headers, arguments);
		}
	}
}
