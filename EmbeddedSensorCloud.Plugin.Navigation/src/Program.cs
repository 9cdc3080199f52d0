/*
 * Serves requests under "/Navi" by filling the @@data@@ placeholder of an HTML template with a
 * prompt, the cities whose map entries lie on a searched street, or the names of every element in
 * the map file. Both map lookups stream the file through SaxParser in its default synchronous mode
 * and pass callbacks that write into instance fields. Each lookup resets those fields before
 * parsing and reads them once StartParsing returns. CheckURL chooses which of these paths Respond
 * takes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EmbeddedSensorCloud.HTTP;

namespace EmbeddedSensorCloud.Plugin.Navigation
{
    public sealed class Program:IPlugin
    {
        public Program()
        {
        }

        public void Initialize()
        {
        }

        public bool IsResponseable(Request request)
        {
            // The match ignores case, so "/navi" and "/Navigation" both pass; CheckURL then
            // decides which page such a path gets.
            return request.Url.StartsWith("/Navi", true, CultureInfo.InvariantCulture);
        }

        public Response Respond(Request request)
        {
            var answer = new Response(System.Net.HttpStatusCode.OK);
            var body = Properties.Resources.index;
            // The three valid cases replace only the placeholder and keep the template, while an
            // unrecognised path replaces the whole page.
            switch (this.CheckURL(request.Url,request.Args))
            {
                case RequestType.Standard:
                    body=body.Replace("@@data@@","Enter a street to search for...");
                    break;
                case RequestType.Search:
                    // CheckURL returns Search only when args holds a non-empty "street", so this
                    // lookup always finds the key.
                    body = body.Replace("@@data@@", this.SearchStreet(request.Args["street"]));
                    break;
                case RequestType.Reload:
                    body = body.Replace("@@data@@", this.ReloadXMLFile());
                    break;
                default:
                    body="<h1>Wrong Navi URL</h1>";
                    break;
            }
            answer.Body = Encoding.UTF8.GetBytes(body);
            return answer;
        }

        private string ReloadXMLFile()
        {
            // A fresh builder keeps names from an earlier reload out of this answer; StartElement
            // appends to it while the synchronous parse below runs.
            this.saxAnswer=new StringBuilder();
            // Create throws FileNotFoundException when the map file is absent, and nothing here
            // catches it, so it leaves Respond.
            SaxParser saxDocumentHandler = SaxParser.Create(XMLFilePath);
            saxDocumentHandler.StartElement = StartElement;
            saxDocumentHandler.StartParsing();
            return this.saxAnswer.ToString();
        }

        private StringBuilder saxAnswer;
        private void StartElement(string name, IDictionary<string,string> attributes)
        {
            this.saxAnswer.Append(name+"<br />");
        }

        /// <summary>
        /// The map file, FH/test.xml in the home folder.
        /// </summary>
        private static string XMLFilePath
        {
            // For a profile folder such as C:\Users\me this gives C:\Users\me\FH\test.xml.
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "FH", "test.xml"); }
        }

        private string SearchStreet(string street)
        {
            // The callbacks read the searched street and fill the city list during parsing, so
            // both must be set before StartParsing.
            this.searchedStreet = street;
            this.cities = new List<string>();
            SaxParser saxDocumentHandler = SaxParser.Create(XMLFilePath);
            saxDocumentHandler.StartElement = SearchStartElement;
            saxDocumentHandler.EndElement = SearchEndElement;
            saxDocumentHandler.StartParsing();

            // An empty list means no node or way both named this street and carried a city.
            if (this.cities.Count == 0)
            {
                return "No city has this street.<br />";
            }
            var answer = new StringBuilder();
            foreach (string city in this.cities)
            {
                answer.Append(city + "<br />");
            }
            return answer.ToString();
        }

        private string searchedStreet;
        private string elementStreet;
        private string elementCity;
        private List<string> cities;
        /// <summary>
        /// The street and city seen so far belong to the most recently opened node or way, because
        /// SearchEndElement reads them when that element closes.
        /// </summary>
        private void SearchStartElement(string name, IDictionary<string,string> attributes)
        {
            // A node or way holds its address in tag children, such as
            // <tag k="addr:street" v="Hauptstraße"/>; a new one starts without an address.
            if (name == "node" || name == "way")
            {
                this.elementStreet = null;
                this.elementCity = null;
            }
            else if (name == "tag" && attributes.ContainsKey("k") && attributes.ContainsKey("v"))
            {
                // Keys are compared exactly and with case, and tags with any other key leave the
                // current address alone.
                if (attributes["k"] == "addr:street")
                {
                    this.elementStreet = attributes["v"];
                }
                else if (attributes["k"] == "addr:city")
                {
                    this.elementCity = attributes["v"];
                }
            }
        }

        private void SearchEndElement(string name)
        {
            // The check waits for the closing tag because the tag children come before it. The
            // street matches without regard to case, so "hauptstraße" finds "Hauptstraße", but
            // Contains compares cities exactly, so "Wien" and "wien" are both listed. Cities keep
            // the order in which they were first found.
            if ((name == "node" || name == "way") && this.elementCity != null
                && string.Equals(this.elementStreet, this.searchedStreet, StringComparison.OrdinalIgnoreCase)
                && !this.cities.Contains(this.elementCity))
            {
                this.cities.Add(this.elementCity);
            }
        }

        private RequestType CheckURL(string url,Dictionary<string,string> args)
        {
            // "/Navi" splits to ["Navi"] and "/Navi/reload/" to ["Navi", "reload"]; empty pieces
            // from repeated or trailing slashes are dropped.
            string[] parts = url.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.Length)
            {
                case 1:
                    if (args.ContainsKey("street") && args["street"].Length > 0)
                    {
                        return RequestType.Search;
                    }
                    return RequestType.Standard;
                case 2:
                    // The first segment is not checked here, since IsResponseable has already
                    // matched the prefix.
                    if (parts[1].ToLowerInvariant() == "reload")
                    {
                        return RequestType.Reload;
                    }
                    break;
            }
            // Three or more segments, or a second segment other than "reload", end here.
            return RequestType.Error;
        }

        enum RequestType
        {
            Error,
            Standard,
            Search,
            Reload
        }
    }
}
