using EmbeddedSensorCloud.HTTP;
using EmbeddedSensorCloud.Plugin.Temperature.Properties;
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EmbeddedSensorCloud.Plugin.Temperature {
    /// <summary>
    /// Provides methods to initialize the temperature sensor-plugin and to create responses to given URLs.
    /// </summary>
    public sealed class Program : IPlugin {
        #region Inner Types
        /// <summary>
        /// Result of CheckURL; Error covers every URL that is not handled, and it gets a fixed HTML
        /// message.
        /// </summary>
        private enum RequestType {
            Error,
            Standard,
            REST,
            Search,
            Page
        }
        #endregion

        #region Fields/Properties
        private readonly ResponseCreator _Creator;
        private readonly Timer _CollectSensorData;
        #endregion

        #region Constructors
        public Program(string server, string database, string tableName, string uid, string password) {
            _Creator = new ResponseCreator(server, database, tableName, uid, password);
            _Creator.OnTimerException += Creator_OnTimerException;

            // Created without a due time, so nothing is written until Initialize starts the timer.
            _CollectSensorData = new Timer(_Creator.WriteSensorDataToDB);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the plugin by starting the timer to get the sensor data from hardware.
        /// </summary>
        public void Initialize() {
            // The first reading is taken immediately, then one every 2000 ms, on a thread-pool
            // thread.
            _CollectSensorData.Change(0, 2000);
        }

        /// <summary>
        /// Checks if the given http-request URL can be handled by the plugin.
        /// </summary>
        /// <param name="request">The full HTTP-Request.</param>
        /// <returns>true, if the URL can be handled, false otherwise.</returns>
        public bool IsResponseable(Request request) {
            // Case-insensitive prefix, so "/gettemperaturex" is also accepted here, but CheckURL
            // later rejects it as Error.
            return request.Url.StartsWith("/GetTemperature", true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Responds to a http request URL that was supplied by the http server. This method should not throw any exceptions.
        /// </summary>
        /// <param name="request">The full HTTP-Request.</param>
        /// <returns>The response to the request URL.</returns>
        public Response Respond(Request request) {
            var response = new Response(HttpStatusCode.OK);
            
            string htmlResponseText = Properties.Resources.index;
            string err = "<h2>Wrong Temperature-URL</h2>";
            // Queries the row count on every request, including REST and error requests that do
            // not use it.
            string pages = "Pages: " + _Creator.GetPageNumbers();

            switch (CheckURL(request.Url, request.Args)) {
                case RequestType.Standard:
                    // Page "0" is mapped to the first page by GetDataOfPage in TempDBManager.
                    htmlResponseText = htmlResponseText.Replace("@@data@@", _Creator.GetDataOfPage("0"));
                    htmlResponseText = htmlResponseText.Replace("@@pages@@", pages);
                    break;
                case RequestType.REST:
                    htmlResponseText = _Creator.CreateRESTDocument(request.Url);
                    response.Headers["Content-Type"] = "text/xml; charset=utf-8";
                    break;
                case RequestType.Search:
                    htmlResponseText = htmlResponseText.Replace("@@data@@", _Creator.GetDataAtDate(request.Args["search"]));
                    htmlResponseText = htmlResponseText.Replace("@@pages@@", string.Empty);
                    break;
                case RequestType.Page:
                    htmlResponseText = htmlResponseText.Replace("@@data@@", _Creator.GetDataOfPage(request.Args["page"]));
                    htmlResponseText = htmlResponseText.Replace("@@pages@@", pages);
                    break;
                default:
                    htmlResponseText = err;
                    break;
            }

            response.Body = Encoding.UTF8.GetBytes(htmlResponseText);

            return response;
        }

        /// <summary>
        /// Checks the request-url for the right type.
        /// </summary>
        /// <param name="url">The url to check.</param>
        /// <param name="args">For getting the request arguments.</param>
        /// <returns>The RequestType depending on the request.</returns>
        private RequestType CheckURL(string url, System.Collections.Generic.Dictionary<string, string> args) {
            // With at most two parts, any further slashes stay in the second part for the REST
            // regex.
            string[] urlParts = url.Split(new char[] { '/' }, 2, StringSplitOptions.RemoveEmptyEntries);

            // is the url invalid?
            bool invalidUrl = urlParts.Length < 1 || urlParts.Length > 2 || (urlParts.Length >= 1 && urlParts[0].ToLowerInvariant() != "gettemperature");
            if (invalidUrl) {
                return RequestType.Error;
            }

            // is it a RESTful url?
            if (urlParts.Length == 2) {
                // Accepts "yyyy", "yyyy/MM" or "yyyy/MM/dd" with fixed digit counts. Out-of-range
                // values such as month 13 pass here but fail to parse in CreateRESTDocument.
                if (Regex.IsMatch(urlParts[1], "^[0-9]{4}(/[0-9]{2}){0,2}$", RegexOptions.CultureInvariant)) {
                    return RequestType.REST;
                }
            }
            else {
                // request arguments-part
                switch (args.Count) {
                    case 0: // show the last 10 entries
                        return RequestType.Standard;
                    case 1:
                        if (args.ContainsKey("search") && Regex.IsMatch(args["search"], "^([0-9]{2}\\.){2}[0-9]{4}$", RegexOptions.CultureInvariant)) {
                            return RequestType.Search;
                        }
                        else if (args.ContainsKey("page") && Int32.TryParse(args["page"], out _)) {
                            return RequestType.Page;
                        }
                        break;
                }
            }

            return RequestType.Error;
        }

        private void Creator_OnTimerException(object sender, Exception e) {
            // After the first failed insert no more readings are recorded until Initialize is
            // called again.
            _CollectSensorData.Change(Timeout.Infinite, 0);
        }
        #endregion
    }
}
