using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace EmbeddedSensorCloud.Plugin.Temperature {
    /// <summary>
    /// Provides methods to create responses with temperature-data that was requested from the client-side.
    /// </summary>
    internal class ResponseCreator {
        #region Fields/Properties
        /// <summary>
        /// Page size shared by the page links and the page query; GetPageNumbers and GetDataOfPage
        /// must agree on it, or the links will not match the pages served.
        /// </summary>
        private const int ENTRIES_PER_PAGE = 10;

        private readonly TempDBManager _Database;
        #endregion

        #region Events
        /// <summary>
        /// Occurs if an exception was catched while running the sensor-data-timer.
        /// </summary>
        public event EventHandler<Exception> OnTimerException;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize a new ResponseCreator for temperature data.
        /// </summary>
        /// <param name="server">The database-server-hostname.</param>
        /// <param name="database">The database to use.</param>
        /// <param name="tableName">The table, where the temperature data is stored in.</param>
        /// <param name="uid">The user-id for the database authentication.</param>
        /// <param name="password">The password for the database authentication.</param>
        public ResponseCreator(string server, string database, string tableName, string uid, string password) {
            _Database = new TempDBManager(server, database, tableName, uid, password);
        }
        #endregion

        #region ResponseMethods
        /// <summary>
        /// Reads the data of the given page and formats it into a readable representation for the site.
        /// </summary>
        /// <param name="page">The page to get the data of.</param>
        /// <returns>The temperature-data from the given page in html-format.</returns>
        public string GetDataOfPage(string page) {
            var htmlResponseText = new StringBuilder("<ul>");
            // A page string that is not a number yields an empty list rather than an error, so the
            // caller always gets a well-formed "<ul></ul>".
            if (Int32.TryParse(page, out int pageNr)) {
                List<TemperatureData> data = _Database.GetDataOfPage(pageNr, ENTRIES_PER_PAGE);
                foreach (var entry in data) {
                    htmlResponseText.AppendFormat("<li><b>{0}:</b> {1} °C</li>",
                        entry.Date.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture), entry.Value);
                }
            }

            htmlResponseText.Append("</ul>");
            return htmlResponseText.ToString();
        }

        /// <summary>
        /// Gets the number of pages for the temperature data.
        /// </summary>
        /// <returns>The temperature data number of pages, available to the user.</returns>
        public string GetPageNumbers() {
            int dataCount = _Database.GetTempDataCount();
            // Pads the count up to a full page. With 23 rows: 10 - 3 = 7 empty slots, (23 + 7) /
            // 10 = 3 pages. An exact multiple such as 20 rows, or no rows, gets no empty slots.
            int emptyEntries = (ENTRIES_PER_PAGE - (dataCount % ENTRIES_PER_PAGE)) % ENTRIES_PER_PAGE;
            int numberOfPages = (dataCount + emptyEntries) / ENTRIES_PER_PAGE;

            var htmlResponse = new StringBuilder();
            // Links are prepended while counting down, so they come out in ascending order 1, 2,
            // 3. A count of zero or below produces no links.
            while (numberOfPages > 0) {
                htmlResponse.Insert(0, string.Format("<a href=\"?page={0}\">{0}</a>", numberOfPages));
                numberOfPages--;
            }

            return htmlResponse.ToString();
        }

        /// <summary>
        /// Gets the temperature data for a day with a given date.
        /// </summary>
        /// <param name="dateToSearch">The day to search for.</param>
        /// <returns>The temperature data available for the given date.</returns>
        public string GetDataAtDate(string dateToSearch) {
            var foundData = new StringBuilder();
            // The exact format with the invariant culture accepts only two-digit day and month and
            // a four-digit year, matching the pattern checked in CheckURL.
            bool invalidDate = !DateTime.TryParseExact(dateToSearch, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
            if (invalidDate) {
                foundData.Append("<h2>Invalid date given!</h2>");
                return foundData.ToString();
            }

            List<TemperatureData> tempData = _Database.GetDataAtDate(date);
            if (tempData.Count == 0) {
                foundData.AppendFormat("<h2>No data found for: {0}</h2>", date.ToString("dd.MM.yyyy"));
                return foundData.ToString();
            }
            
            foundData.AppendFormat("<h2>{0}:</h2><ul>", date.ToString("dd.MM.yyyy"));

            // Only the values are listed; the day is already in the heading, and the rows come
            // newest first from the query.
            tempData.ForEach(data => foundData.AppendFormat("<li>{0} °C</li>", data.Value));

            foundData.Append("</ul>");
            return foundData.ToString();
        }

        /// <summary>
        /// Creates the REST document of the data, of the time-period from the request-url.
        /// </summary>
        /// <param name="requestURL">The url to find the time-period.</param>
        /// <returns>The REST-formated string with the data for the given time-period.</returns>
        public string CreateRESTDocument(string requestURL) {
            var doc = new XmlDocument();
            var dec = doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            doc.AppendChild(dec);

            // On any parse failure the body is the XML declaration followed by this bare fragment,
            // not a document with a root element.
            var err = "<fail>Request was invalid.</fail>";

            // split the url in "part0, gettemperature and part1, the year/month/day" 
            var urlParts = requestURL.Split(new char[] { '/' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Splitting into at most 2 parts keeps everything after the first slash together. For
            // example, "/GetTemperature/2018/05/12" gives "GetTemperature" and "2018/05/12".
            if (urlParts.Length < 2) {
                return doc.OuterXml + err;
            }

            var yearMonthDayParts = urlParts[1].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The number of date segments picks the format below: 1 means year, 2 means month, 3
            // means day.
            if (yearMonthDayParts.Length < 1 || yearMonthDayParts.Length > 3) {
                // we want only REST format as request-url
                return doc.OuterXml + err;
            }

            string[] formats = new string[] { "yyyy", "yyyy/MM", "yyyy/MM/dd" };
            // Both start and end are parsed from the same text, so each starts at midnight of the
            // first day of the period. The end is widened in the switch.
            if (!DateTime.TryParseExact(urlParts[1], formats[yearMonthDayParts.Length - 1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateFrom)
                || !DateTime.TryParseExact(urlParts[1], formats[yearMonthDayParts.Length - 1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTo)) {
                return doc.OuterXml + err;
            }

            switch(yearMonthDayParts.Length) {
                case 1:
                    // The year, month and day each end at 23:59:59.999 of their last day, so
                    // that BETWEEN takes in all readings of that day.
                    dateTo = new DateTime(dateTo.Year, 12, 31, 23, 59, 59, 999);
                    break;
                case 2:
                    dateTo = new DateTime(dateTo.Year, dateTo.Month, DateTime.DaysInMonth(dateTo.Year, dateTo.Month), 23, 59, 59, 999);
                    break;
                case 3:
                    dateTo = new DateTime(dateTo.Year, dateTo.Month, dateTo.Day, 23, 59, 59, 999);
                    break;
            }

            List<TemperatureData> tempData = _Database.GetDataAtRange(dateFrom, dateTo);

            #region xml-generating
            // The year element must be the second child of the document, after the declaration,
            // because CreateNewNodes finds it through ChildNodes[1].
            XmlElement yearNode = doc.CreateElement("temperatureRestYear");
            var attr = doc.CreateAttribute("value");
            attr.Value = dateFrom.Year.ToString();
            yearNode.Attributes.Append(attr);
            doc.AppendChild(yearNode);

            // -1 matches no month or day, so the first reading always opens a new month and day
            // node.
            int oldMonth = -1, oldDay = -1;
            XmlElement monthNode = null, dayNode = null;
            foreach (var temp in tempData) {
                CreateNewNodes(doc, ref monthNode, ref dayNode, temp.Date, ref oldMonth, ref oldDay);

                var valNode = doc.CreateElement("value");
                attr = doc.CreateAttribute("time");
                // Time is written as seconds since midnight, for example 13:05:30 becomes 47130.
                attr.Value = temp.Date.TimeOfDay.TotalSeconds.ToString();
                valNode.Attributes.Append(attr);
                valNode.AppendChild(doc.CreateTextNode(temp.Value.ToString()));
                dayNode.AppendChild(valNode);
            }
            #endregion

            return doc.OuterXml;
        }

        /// <summary>
        /// Creates new month and/or day xml-nodes.
        /// </summary>
        /// <param name="doc">The document to append the nodes to.</param>
        /// <param name="monthNode">The node to hold the month-node.</param>
        /// <param name="dayNode">The node to hold the day-node.</param>
        /// <param name="entryDate">The date to check, if we come into a new day or new month.</param>
        /// <param name="oldMonth">The memory variable that holds the number of the last encountered month.</param>
        /// <param name="oldDay">The memory variable that holds the number of the last encountered day.</param>
        private void CreateNewNodes(XmlDocument doc, ref XmlElement monthNode, ref XmlElement dayNode, DateTime entryDate, ref int oldMonth, ref int oldDay) {
            // Relies on rows arriving in ascending date order, so each month and day is opened
            // once. A new month always starts a new day node too, even when the day number equals
            // the previous one.
            if (entryDate.Month != oldMonth) {
                monthNode = doc.CreateElement("temperatureRestMonth");
                var attr = doc.CreateAttribute("value");
                attr.Value = entryDate.Month.ToString();
                monthNode.Attributes.Append(attr);
                doc.ChildNodes[1].AppendChild(monthNode);
                oldMonth = entryDate.Month;

                dayNode = doc.CreateElement("temperatureRestDay");
                attr = doc.CreateAttribute("value");
                attr.Value = entryDate.Day.ToString();
                dayNode.Attributes.Append(attr);
                monthNode.AppendChild(dayNode);

                oldDay = entryDate.Day;
            }
            else if (entryDate.Month == oldMonth && entryDate.Day != oldDay) {
                dayNode = doc.CreateElement("temperatureRestDay");
                var attr = doc.CreateAttribute("value");
                attr.Value = entryDate.Day.ToString();
                dayNode.Attributes.Append(attr);
                if (monthNode != null) {
                    monthNode.AppendChild(dayNode);
                    oldDay = entryDate.Day;
                }
            }
        }

        /// <summary>
        /// Creates random temperature data and writes it to the database.
        /// </summary>
        /// <param name="state">A nothing-state.</param>
        public void WriteSensorDataToDB(Object state) {
            // A new Random is created on every tick. Random.Next(40) gives 0 to 39, and the
            // rounded fraction is 0.00 to 1.00, so values range from 0 to 40.
            var rand = new Random();
            int celsius = rand.Next(40);
            double celcDecimal = Math.Round(rand.NextDouble(), 2, MidpointRounding.AwayFromZero);
            
            float temperature = celsius + (float)celcDecimal;

            try {
                _Database.InsertData(temperature);
            }
            catch (Exception excp) {
                // Failures are not rethrown on the timer thread; they are reported through the
                // event, and the plug-in then stops the timer.
                OnTimerException?.Invoke(this, excp);
            }
        }
        #endregion
    }
}
