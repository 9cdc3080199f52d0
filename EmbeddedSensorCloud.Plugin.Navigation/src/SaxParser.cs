/*
 * Streams an XML file with XmlReader and reports it as callbacks in SAX style: document start,
 * element start with its attributes, text, element end and document end. A caller builds a parser
 * through Create, sets handlers, and then calls StartParsing. In the default synchronous mode the
 * file is read on the caller's thread and the delegate properties are invoked. In asynchronous
 * mode a new thread reads it and the On events are raised instead, so handlers attached to the
 * other set are never called. A handler that is not set is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace EmbeddedSensorCloud.Plugin.Navigation
{
    class SaxParser
    {
        /// <summary>
        /// These events are raised only when the parser was created as asynchronous.
        /// </summary>
        public event Action OnStartDocument;
        public event Action<string, IDictionary<string, string>> OnStartElement;
        public event Action<string> OnCharacters;
        public event Action<string> OnEndElement;
        public event Action OnEndDocument;

        private readonly string _FilePath;

        private readonly bool _IgnoreWhitespaces;

        private readonly bool _IsAsynchronous;

        /// <summary>
        /// These delegate properties are invoked only in synchronous mode.
        /// </summary>
        public Action StartDocument { get => startDocument; set => startDocument = value; }

        public Action<string, IDictionary<string, string>> StartElement { get => startElement; set => startElement = value; }

        public Action<string> Characters { get => characters; set => characters = value; }

        public Action<string> EndElement { get => endElement; set => endElement = value; }

        public Action EndDocument { get => endDocument; set => endDocument = value; }

        private Action startDocument;
        private Action<string, IDictionary<string, string>> startElement;
        private Action<string> characters;
        private Action<string> endElement;
        private Action endDocument;

        public bool FinishedWork { get => finishedWork; private set => finishedWork = value; }

        private bool finishedWork;

        private SaxParser(string filePath, bool ignoreWhitespaces, bool isAsynchronous)
        {
            this._FilePath = filePath;
            this._IgnoreWhitespaces = ignoreWhitespaces;
            this._IsAsynchronous = isAsynchronous;
        }

        public static SaxParser Create(string filePath, bool ignoreWhitespaces = true, bool isAsynchronous = false)
        {
            // The check happens at creation, so a missing file fails before any handler is set.
            if (!File.Exists(filePath)) throw new FileNotFoundException();

            return new SaxParser(filePath, ignoreWhitespaces, isAsynchronous);
        }

        public void StartParsing()
        {
            if (!this._IsAsynchronous)
            {
                this.ParseStream();
                return;
            }

            // The thread is neither joined nor watched, so StartParsing returns at once and
            // exceptions from parsing arise on that thread rather than in the caller.
            var thread = new Thread(new ThreadStart(this.ParseStream));
            thread.Start();
        }

        private void ParseStream()
        {
            var settings = this.InitializeSettings();

            using (var reader = XmlReader.Create(this._FilePath, settings))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.XmlDeclaration:
                            this.StartDocument_Fire();
                            break;

                        case XmlNodeType.Element:

                            // Each element gets its own dictionary, which is empty rather than
                            // null when there are no attributes, so handlers can test keys
                            // directly.
                            var attributes = new Dictionary<string, string>();

                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    // reader.Name includes any prefix, so an attribute such as
                                    // xml:lang is stored under "xml:lang".
                                    attributes[reader.Name] = reader.Value;
                                }

                                // Moving back to the element is needed so that reader.Name and
                                // IsEmptyElement below describe the element and not its last
                                // attribute.
                                reader.MoveToElement();
                            }

                            // A self-closing element such as <a/> produces no EndElement node, so
                            // its EndElement callback is fired here.
                            this.StartElement_Fire(reader.Name, attributes);
                            if (reader.IsEmptyElement) this.EndElement_Fire(reader.Name);
                            break;

                        case XmlNodeType.EndElement:
                            this.EndElement_Fire(reader.Name);
                            break;

                        case XmlNodeType.Text:
                            // Value gives the text with character references such as &amp; already
                            // resolved.
                            this.Characters_Fire(reader.Value);
                            break;

                        case XmlNodeType.Whitespace:
                            // With whitespace ignored the reader itself drops these nodes, so this
                            // case only sees them when _IgnoreWhitespaces is false.
                            if (!this._IgnoreWhitespaces) this.Characters_Fire(reader.Value);
                            break;
                    }
                }

                // EndDocument fires only after the reader reaches the end of the file; a malformed
                // file makes Read throw XmlException first, so the document end is never reported.
                if (reader.ReadState == ReadState.EndOfFile && reader.EOF) this.EndDocument_Fire();
            }
        }

        private XmlReaderSettings InitializeSettings()
        {
            // Fragment conformance accepts input with several top-level elements.
            // DtdProcessing.Ignore skips a DOCTYPE instead of rejecting it. Comments are never
            // reported.
            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreComments = true,
                IgnoreWhitespace = this._IgnoreWhitespaces,
                DtdProcessing = DtdProcessing.Ignore,
                CloseInput = true
            };

            return settings;
        }

        /// <summary>
        /// Each Fire method picks the delegate property or the event from the mode fixed at
        /// creation and does nothing when that handler is not set.
        /// </summary>
        private void StartDocument_Fire()
        {
            if (!this._IsAsynchronous)
            {
                if (this.StartDocument != null) this.StartDocument();
            }
            else
            {
                if (this.OnStartDocument != null) this.OnStartDocument();
            }
        }

        private void StartElement_Fire(string name, IDictionary<string, string> attributes)
        {
            if (!this._IsAsynchronous)
            {
                if (this.StartElement != null) this.StartElement(name, attributes);
            }
            else
            {
                if (this.OnStartElement != null) this.OnStartElement(name, attributes);
            }
        }

        private void Characters_Fire(string value)
        {
            if (!this._IsAsynchronous)
            {
                if (this.Characters != null) this.Characters(value);
            }
            else
            {
                if (this.OnCharacters != null) this.OnCharacters(value);
            }
        }

        private void EndElement_Fire(string name)
        {
            if (!this._IsAsynchronous)
            {
                if (this.EndElement != null) this.EndElement(name);
            }
            else
            {
                if (this.OnEndElement != null) this.OnEndElement(name);
            }
        }

        private void EndDocument_Fire()
        {
            if (!this._IsAsynchronous)
            {
                if (this.EndDocument != null) this.EndDocument();
            }
            else
            {
                if (this.OnEndDocument != null) this.OnEndDocument();
            }
        }
    }
}
