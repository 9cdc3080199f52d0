using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using EmbeddedSensorCloud.HTTP;
using MySql.Data.MySqlClient;
using Xunit;

namespace EmbeddedSensorCloud.Tests
{
	/// <summary>
	/// Runs against the MariaDB that .ci/run starts, with the user it makes.
	/// </summary>
	public class TemperatureTests
	{
		/// <summary>
		/// Host, database, table, user and password, the same order as the constructor takes.
		/// </summary>
		internal const string Arguments = "localhost SWE_Temperature TemperatureData sensorcloud sensorcloud";
		private const string Table = "TemperatureTest";

		private readonly Plugin.Temperature.Program plugin;

		/// <summary>
		/// 20 readings on 5 March 2020 from 10:00 (value = minute), then one on the last day of April,
		/// one on the last day of the year and one at the first moment of the next year.
		/// </summary>
		public TemperatureTests()
		{
			using (var conn = new MySqlConnection("SERVER = localhost; DATABASE = SWE_Temperature; UID = sensorcloud; PASSWORD = sensorcloud"))
			{
				conn.Open();
				// Each test gets a fresh copy of the TemperatureData structure with the same 23
				// rows, and TemperatureData itself is left alone.
				new MySqlCommand("DROP TABLE IF EXISTS " + Table + "; CREATE TABLE " + Table + " LIKE TemperatureData;", conn).ExecuteNonQuery();
				var rows = new List<KeyValuePair<DateTime, float>>();
				for (int minute = 0; minute < 20; minute++)
				{
					rows.Add(new KeyValuePair<DateTime, float>(new DateTime(2020, 3, 5, 10, minute, 0), minute));
				}
				rows.Add(new KeyValuePair<DateTime, float>(new DateTime(2020, 4, 30, 12, 0, 0), 30));
				rows.Add(new KeyValuePair<DateTime, float>(new DateTime(2020, 12, 31, 18, 0, 0), 31));
				rows.Add(new KeyValuePair<DateTime, float>(new DateTime(2021, 1, 1), 40));
				foreach (var row in rows)
				{
					var insert = new MySqlCommand("INSERT INTO " + Table + " (CaptureDate, Temperature) VALUES (@date, @value);", conn);
					insert.Parameters.AddWithValue("@date", row.Key);
					insert.Parameters.AddWithValue("@value", row.Value);
					insert.ExecuteNonQuery();
				}
			}
			plugin = new Plugin.Temperature.Program("localhost", "SWE_Temperature", Table, "sensorcloud", "sensorcloud");
		}

		private Response Respond(string url, string argument = null, string value = null)
		{
			var args = new Dictionary<string, string>();
			if (argument != null) { args[argument] = value; }
			var request = new Request("GET", url, HttpVersion.Version11, new Dictionary<string, string>(), args);
			Assert.True(plugin.IsResponseable(request), url);
			return plugin.Respond(request);
		}

		private string Body(string url, string argument = null, string value = null)
		{
			return Encoding.UTF8.GetString(Respond(url, argument, value).Body);
		}

		/// <summary>
		/// Newest first, counting down from minute "from" to minute "to".
		/// </summary>
		private static string Readings(int from, int to)
		{
			var list = new StringBuilder();
			for (int minute = from; minute >= to; minute--)
			{
				list.AppendFormat("<li><b>05.03.2020 10:{0:00}:00:</b> {0} °C</li>", minute);
			}
			return list.ToString();
		}

		private static string RestDay(int day, int from, int to)
		{
			var values = new StringBuilder("<temperatureRestDay value=\"" + day + "\">");
			for (int minute = from; minute <= to; minute++)
			{
				// Time is seconds since midnight: 10:00 is 36000 and each minute adds 60, so
				// minute 5 gives 36300. 43200 is 12:00 and 64800 is 18:00.
				values.AppendFormat("<value time=\"{0}\">{1}</value>", 36000 + minute * 60, minute);
			}
			return values + "</temperatureRestDay>";
		}

		[Fact]
		public void PagesShowTheNewestReadingsFirstWithTheirLinks()
		{
			// 23 rows at 10 per page make 3 pages. Page 1 holds the three later readings and
			// minutes 19 to 13, page 2 minutes 12 to 3, and page 3 minutes 2 to 0.
			const string pages = "<b>Pages: <a href=\"?page=1\">1</a><a href=\"?page=2\">2</a><a href=\"?page=3\">3</a></b>";
			string latest = Body("/GetTemperature");
			Assert.Contains("<ul><li><b>01.01.2021 00:00:00:</b> 40 °C</li><li><b>31.12.2020 18:00:00:</b> 31 °C</li>"
				+ "<li><b>30.04.2020 12:00:00:</b> 30 °C</li>" + Readings(19, 13) + "</ul>", latest);
			Assert.Contains(pages, latest);

			string second = Body("/GetTemperature", "page", "2");
			Assert.Contains("<ul>" + Readings(12, 3) + "</ul>", second);
			Assert.Contains(pages, second);
			Assert.Contains("<ul>" + Readings(2, 0) + "</ul>", Body("/GetTemperature", "page", "3"));
		}

		[Fact]
		public void SearchShowsTheValuesOfADay()
		{
			var values = new StringBuilder();
			for (int minute = 19; minute >= 0; minute--) { values.AppendFormat("<li>{0} °C</li>", minute); }

			// A day search lists only values, newest first, and no times.
			Assert.Contains("<h2>05.03.2020:</h2><ul>" + values + "</ul>", Body("/GetTemperature", "search", "05.03.2020"));
			Assert.Contains("<h2>No data found for: 06.03.2020</h2>", Body("/GetTemperature", "search", "06.03.2020"));
		}

		[Fact]
		public void RestGroupsTheReadingsOfThePeriodByMonthAndDay()
		{
			const string start = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><temperatureRestYear value=\"2020\">";
			// Month and day take two digits. "/2020/3" is refused below.
			var day = Respond("/GetTemperature/2020/03/05");
			Assert.Equal("text/xml; charset=utf-8", day.Headers["Content-Type"]);
			Assert.Equal(start + "<temperatureRestMonth value=\"3\">" + RestDay(5, 0, 19) + "</temperatureRestMonth></temperatureRestYear>",
				Encoding.UTF8.GetString(day.Body));

			Assert.Equal(start + "<temperatureRestMonth value=\"4\"><temperatureRestDay value=\"30\"><value time=\"43200\">30</value>"
				+ "</temperatureRestDay></temperatureRestMonth></temperatureRestYear>", Body("/GetTemperature/2020/04"));

			// The reading at the first moment of 2021 is not part of 2020.
			Assert.Equal(start + "<temperatureRestMonth value=\"3\">" + RestDay(5, 0, 19) + "</temperatureRestMonth>"
				+ "<temperatureRestMonth value=\"4\"><temperatureRestDay value=\"30\"><value time=\"43200\">30</value></temperatureRestDay></temperatureRestMonth>"
				+ "<temperatureRestMonth value=\"12\"><temperatureRestDay value=\"31\"><value time=\"64800\">31</value></temperatureRestDay></temperatureRestMonth>"
				+ "</temperatureRestYear>", Body("/GetTemperature/2020"));
		}

		[Fact]
		public void InsertDataWritesEachValueOfAList()
		{
			var database = new Plugin.Temperature.TempDBManager("localhost", "SWE_Temperature", Table, "sensorcloud", "sensorcloud");

			Assert.Equal(2, database.InsertData(new List<float> { 1.5f, 2.5f }));
			// 23 seeded rows plus the 2 inserted make 25.
			Assert.Equal(25, database.GetTempDataCount());
		}

		[Fact]
		public void OtherUrlsAreRefused()
		{
			Assert.Equal("<h2>Wrong Temperature-URL</h2>", Body("/GetTemperature/2020/3"));
			// A page that is not a number is refused.
			Assert.Equal("<h2>Wrong Temperature-URL</h2>", Body("/GetTemperature", "page", "last"));
		}
	}
}
