using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace EmbeddedSensorCloud.Plugin.Temperature {
    /// <summary>
    /// Provides access methods to the database.
    /// </summary>
    internal class TempDBManager {
        #region Fields/Properties
        private readonly string _ConnectionString;

        private readonly string _TemperatureTable;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the TempDBManager class using the default database.
        /// </summary>
        public TempDBManager() {
            _TemperatureTable = "TemperatureData";
            _ConnectionString = "SERVER = localhost; DATABASE = SWE_Temperature; UID = root; PASSWORD = <password>";
        }

        /// <summary>
        /// Initialize a new instance of the TempDBManager class.
        /// </summary>
        /// <param name="server">The database server hostname.</param>
        /// <param name="database">The database to use.</param>
        /// <param name="tableName">The database table name to use.</param>
        /// <param name="uid">User id for the database connection.</param>
        /// <param name="password">Password for the database user authentication.</param>
        public TempDBManager(string server, string database, string tableName, string uid, string password) {
            _TemperatureTable = tableName;
            _ConnectionString = string.Format("SERVER = {0}; DATABASE = {1}; UID = {2}; PASSWORD = {3}", server, database, uid, password);
        }
        #endregion
        
        #region DatabaseMethods
        private MySqlConnection GetConnection() {
            try {
                var conn = new MySqlConnection(_ConnectionString);
                conn.Open();
                return conn;
            }
            catch (MySqlException) {
                // Clears pooled connections after a failed open, so the next attempt does not
                // reuse a broken pooled connection; the exception is still thrown to the caller.
                MySqlConnection.ClearAllPools();
                throw;
            }
        }

        /// <summary>
        /// Inserts a single line of sensor data into the temperature data table.
        /// </summary>
        /// <param name="temperatureValue">The temperature value measured by the sensor.</param>
        /// <returns>The number of rows affected by the insert command.</returns>
        public int InsertData(float temperatureValue) {
            using (var conn = GetConnection()) {
                // Only the value is supplied; CaptureDate must be filled in by the table itself,
                // since every query orders and filters by it.
                string insertQuery = string.Format("INSERT INTO `{0}`(`Temperature`) VALUES (@temperature);", _TemperatureTable);
                var cmd = new MySqlCommand(insertQuery, conn);
                cmd.Parameters.AddWithValue("@temperature", temperatureValue);
                cmd.Prepare();

                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a list of sensor temperature data into the database.
        /// </summary>
        /// <param name="temperatureValues">The list of sensor data to insert in the table.</param>
        /// <returns>The number of total rows affected by inserting the list.</returns>
        public int InsertData(List<float> temperatureValues) {
            using (var conn = GetConnection()) {
                var cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = string.Format("INSERT INTO `{0}`(`Temperature`) VALUES (@temperature);", _TemperatureTable);
                cmd.Parameters.Add("@temperature", MySqlDbType.Float);
                cmd.Prepare();

                int affectedRows = 0, totalAffectedRows = 0;
                foreach (float tempVal in temperatureValues) {
                    cmd.Parameters["@temperature"].Value = tempVal;

                    affectedRows = cmd.ExecuteNonQuery();
                    if (affectedRows > 0) {
                        totalAffectedRows += affectedRows;
                    }
                }

                return totalAffectedRows;
            }
        }

        /// <summary>
        /// Gets the data available for a specific day.
        /// </summary>
        /// <param name="date">The day to get the data from.</param>
        /// <returns>The temperature data of the given day.</returns>
        public List<TemperatureData> GetDataAtDate(DateTime date) {
            using (var conn = GetConnection()) {
                var data = new List<TemperatureData>();

                // The day is passed as a "yyyy-MM-dd" string and compared against
                // DATE(CaptureDate), so the time of day is ignored. Rows come newest first.
                string selectString = string.Format("SELECT `CaptureDate`, `Temperature` FROM `{0}` WHERE DATE(`CaptureDate`) = @date ORDER BY `CaptureDate` DESC;", _TemperatureTable);
                var cmd = new MySqlCommand(selectString, conn);
                cmd.Parameters.AddWithValue("@date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                using (MySqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        var tempData = new TemperatureData();
                        tempData.Date = reader.GetDateTime("CaptureDate");
                        tempData.Value = reader.GetFloat("Temperature");

                        data.Add(tempData);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Gets the data, available for a specified time period.
        /// </summary>
        /// <param name="fromDate">The date to start with.</param>
        /// <param name="toDate">The end-date.</param>
        /// <returns>The temperature data available within the given time period.</returns>
        public List<TemperatureData> GetDataAtRange(DateTime fromDate, DateTime toDate) {
            using (var conn = GetConnection()) {
                var data = new List<TemperatureData>();

                // BETWEEN includes both ends. Ascending order is required by the XML grouping in
                // ResponseCreator.CreateNewNodes.
                string selectString = string.Format("SELECT `CaptureDate`, `Temperature` FROM `{0}` WHERE `CaptureDate` BETWEEN @fromDate AND @toDate ORDER BY `CaptureDate`;", _TemperatureTable);
                var cmd = new MySqlCommand(selectString, conn);

                cmd.Parameters.AddWithValue("@fromDate", fromDate);
                cmd.Parameters.AddWithValue("@toDate", toDate);
                cmd.Prepare();
                using (MySqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        var tempData = new TemperatureData();
                        tempData.Date = reader.GetDateTime("CaptureDate");
                        tempData.Value = reader.GetFloat("Temperature");

                        data.Add(tempData);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Gets a set of temperature data of a page (contains a number of entries) from the temperature table.
        /// </summary>
        /// <param name="page">The page number.</param>
        /// <param name="limit">The limit for the selection of data.</param>
        /// <returns>A set of temperature data from the given page.</returns>
        public List<TemperatureData> GetDataOfPage(int page, int limit) {
            using (var conn = GetConnection()) {
                var tempData = new List<TemperatureData>(limit);

                // Page numbers start at 1. Page 0 and page 1 both map to offset 0, and negative
                // pages give a negative offset. Page 3 with limit 10 starts at row 20.
                if (page > 0) {
                    page--; // we want page x-1, because the start-index begins at 0
                }
                int pageStart = page * limit;
                // Newest first, so page 1 always holds the latest readings.
                string selectString = string.Format("SELECT `CaptureDate`, `Temperature` FROM `{0}` ORDER BY `CaptureDate` DESC LIMIT @start, @count;", _TemperatureTable);
                var cmd = new MySqlCommand(selectString, conn);

                cmd.Parameters.AddWithValue("@start", pageStart);
                cmd.Parameters.AddWithValue("@count", limit);
                cmd.Prepare();
                using (MySqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        var data = new TemperatureData();
                        data.Date = reader.GetDateTime("CaptureDate");
                        data.Value = reader.GetFloat("Temperature");

                        tempData.Add(data);
                    }
                }

                return tempData;
            }
        }

        /// <summary>
        /// Gets the total count of entries in the temperature table.
        /// </summary>
        /// <returns>The total entry count of the temperature table.</returns>
        public int GetTempDataCount() {
            using (var conn = GetConnection()) {
                string countString = string.Format("SELECT COUNT(ID) FROM {0};", _TemperatureTable);
                var cmd = new MySqlCommand(countString, conn);
                using (MySqlDataReader reader = cmd.ExecuteReader()) {
                    // Stays -1 if the query returns no row. GetPageNumbers then computes (-1 + 1) /
                    // 10 = 0 pages.
                    int totalEntries = -1;
                    while (reader.Read()) {
                        totalEntries = reader.GetInt32(0);
                    }

                    return totalEntries;
                }
            }
        }
        #endregion
    }
}
