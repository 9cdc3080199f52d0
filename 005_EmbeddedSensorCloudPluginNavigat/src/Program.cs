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
            // The prefix test ignores case, so "/navi" and "/NAVIGATION" are also claimed by this
            // plug-in.
            return request.Url.StartsWith("/Navi", true, CultureInfo.InvariantCulture);
        }

        public Response Respond(Request request)
        {
            var answer = new Response(System.Net.HttpStatusCode.OK);
            var body = Properties.Resources.index;
            switch (this.CheckURL(request.Url,request.Args))
            {
                case RequestType.Standard:
                    body=body.Replace("@@data@@","Enter a street to search for...");
                    break;
                case RequestType.Search:
                    
                    break;
                case RequestType.Reload:
                    body = body.Replace("@@data@@", this.ReloadXMLFile());
                    break;
                default:
                    // An unrecognised URL replaces the whole page, so the template is not used.
                    body="<h1>Wrong Navi URL</h1>";
                    break;
            }
            answer.Body = Encoding.UTF8.GetBytes(body);
            return answer;
        }

        private string ReloadXMLFile()
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\FH\\test.xml";
            // A fresh builder per reload keeps names from an earlier reload out of this page.
            this.saxAnswer=new StringBuilder();
            // Create throws FileNotFoundException when the file is absent, and nothing here
            // catches it.
            SaxParser saxDocumentHandler = SaxParser.Create(path);
            saxDocumentHandler.StartElement = StartElement;
            // Parsing runs on this thread by default, so every StartElement callback has run
            // before the text is read back.
            saxDocumentHandler.StartParsing();
            return this.saxAnswer.ToString();
        }

        private StringBuilder saxAnswer;
        private void StartElement(string name, IDictionary<string,string> attributes)
        {
            this.saxAnswer.Append(name+"<br />");
        }

        private RequestType CheckURL(string url,Dictionary<string,string> args)
        {
            // Empty segments are dropped, so "/Navi/" gives one part and "/Navi//reload" gives
            // two.
            string[] parts = url.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.Length)
            {
                // A street argument counts only when it is non-empty; "?street=" still yields the
                // search prompt.
                case 1:
                    if (args.ContainsKey("street") && args["street"].Length > 0)
                    {
                        return RequestType.Search;
                    }
                    return RequestType.Standard;
                case 2:
                    // The reload segment is matched regardless of case. Any other second segment,
                    // or three or more segments, is an error.
                    if (parts[1].ToLowerInvariant() == "reload")
                    {
                        return RequestType.Reload;
                    }
                    break;
            }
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
