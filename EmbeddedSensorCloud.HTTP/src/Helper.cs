/*
 * Helper methods split a raw request target into its path and its query arguments, map the version
 * token to a Version, and split a header line into name and value. Request.Parse calls each of
 * them while it reads a request.
 */
using System.Collections.Generic;
using System.Web;
using System;

namespace EmbeddedSensorCloud.HTTP
{
	internal static class Helper
	{
		/// <summary>
		/// Returns an empty dictionary when there is no '?' or nothing follows it. Otherwise
		/// ParseQueryString decodes the query and joins repeated names into one comma-separated
		/// value, so "a=1&amp;a=2" gives a → "1,2".
		/// </summary>
		internal static Dictionary<string, string> ToArguments(string url)
		{
			var arguments = new Dictionary<string, string>();
			int startArgumentsIndex = url.IndexOf('?');
			if (startArgumentsIndex != -1 &&
				startArgumentsIndex + 1 < url.Length)
			{
				var query = url.Substring(startArgumentsIndex + 1);
				var arrayUrlArguments = HttpUtility.ParseQueryString(query);

				if (arrayUrlArguments != null)
				{
					foreach (var argumentName in arrayUrlArguments)
					{
						var argumentNameString = (string)argumentName;
						// A word without "=" has no name, and is left out.
						if (argumentNameString == null)
						{
							continue;
						}
						arguments.Add(argumentNameString, arrayUrlArguments[argumentNameString]);
					}
				}
			}
			return arguments;
		}

		internal static string ToUrlWithoutArguments(string url)
		{
			int startArgumentsIndex = url.IndexOf('?');
			if (startArgumentsIndex >= 0)
			{
				return url.Substring(0, startArgumentsIndex);
			}
			return url;
		}


		internal static Version ToHTTPVersion(string httpVersion)
		{

			switch (httpVersion)
			{
				case "HTTP/1.1":
					return System.Net.HttpVersion.Version11;

				case "HTTP/1.0":
				// Any token other than HTTP/1.1, even an unknown one, falls back to 1.0.
				default:
					return System.Net.HttpVersion.Version10;
			}
		}

		internal static KeyValuePair<string, string> ToHeader(string line)
		{
			int indexColon = line.IndexOf(':');
			if (indexColon <= 0)
			{
				throw new Exception("Invalid http header line: " + line);
			}
			var header = line.Substring(0, indexColon);
			int startVal = indexColon + 1;
			// Only spaces after the colon are skipped, so "Accept:  text/html" gives ("Accept",
			// "text/html"). Tabs and trailing spaces stay in the value, and the name is not
			// trimmed.
			while (startVal < line.Length && line[startVal] == ' ')
			{
				startVal++;
			}
			var value = line.Substring(startVal);
			return new KeyValuePair<string, string>(header, value);
		}
	}
}
