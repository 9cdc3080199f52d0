/*
 * Base for log sinks: subclasses supply Write, and WriteLine adds the platform newline before
 * handing the text to that Write.
 */
using System;

namespace EmbeddedSensorCloud.Log
{
    public abstract class LogBase
    {
        public abstract void Write(string message);

        public void WriteLine(string message)
        {
            message += Environment.NewLine;
            this.Write(message);
        }
    }
}
