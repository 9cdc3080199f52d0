/*
 * Serves files from a www directory as HTTP responses. IsResponseable and Respond both turn the
 * request URL into a full path with getFullPath, which adds index.html to URLs ending in a slash
 * and returns an empty string for paths outside the base directory. Respond keeps file bytes in
 * memory, keyed by URL, while the cached total stays under 5 MiB.
 */
using EmbeddedSensorCloud.HTTP;
using EmbeddedSensorCloud.Plugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EmbeddedSensorCloud.Plugin.StaticFile
{
	public sealed class Program : IPlugin
	{
		private const int maxCacheSize = 5 * 1024 * 1024;
		/// <summary>
		/// Running byte total of fileCache; it only grows, since entries are never removed.
		/// </summary>
		private int currentCacheSize = 0;
		private Dictionary<string, byte[]> fileCache;
		private string wwwDir;

		public Program(string wwwDirectory)
		{
			this.fileCache = new Dictionary<string, byte[]>();
			this.wwwDir = wwwDirectory;
		}

		public void Initialize()
		{
			if (!Directory.Exists(wwwDir))
			{
				throw new DirectoryNotFoundException("Invalid www directory!");
			}
		}

		public bool IsResponseable(Request request)
		{
			if (string.IsNullOrEmpty(request.Url))
			{
				return false;
			}

			string path = getFullPath(request.Url);

			return (File.Exists(path)) && (MIMEAssistant.GetMIMEType(path) != null);
		}

		private string getFullPath(string url)
		{
			//url ends with '/'
			//redirect to index.html as default request
			if (url.EndsWith("/"))
			{
				url += "index.html";
			}

            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(wwwDir) ? "." : wwwDir);
                // Substring(1) drops the leading slash, because Path.Combine would otherwise treat
                // the URL as rooted and discard basePath.
                string path = Path.GetFullPath(Path.Combine(basePath, url.Substring(1)));

                // The trailing separator stops a sibling such as "www2" from passing the prefix
                // check for "www".
                string baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? basePath
                    : basePath + Path.DirectorySeparatorChar;

                if (!path.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    return String.Empty;
                }
                
				return path;
            }
            catch
            {
                return String.Empty;
            }       
		}

		public Response Respond(Request request)
		{
			string filePath = getFullPath(request.Url);
			string contentType = MIMEAssistant.GetMIMEType(filePath);

            Response response = new Response(System.Net.HttpStatusCode.OK);
            response.Headers["Content-Type"] = contentType;

			//file doesn't exist in cache
			if (!fileCache.ContainsKey(request.Url))
			{
				response.Body = File.ReadAllBytes(filePath);

				// With 4 MiB cached, a 2 MiB file gives 6 MiB, so it is served but not cached.
				int newCacheSize = currentCacheSize + response.Body.Length;

                //add to cache if file doesn't exceed max cache size
				if (newCacheSize < maxCacheSize)
				{
					// The key is the raw URL, so "/" and "/index.html" are cached separately.
					fileCache.Add(request.Url, response.Body);
					currentCacheSize = newCacheSize;
				}
			}
			else
			{
				//read from cache if it has the respective file
				response.Body = fileCache[request.Url];
			}

			return response;
		}
	}
}
