/*
 * Sends log text unchanged to standard output; newlines come only from WriteLine.
 */
using System;

namespace EmbeddedSensorCloud.Log
{
    public sealed class ConsoleLog : LogBase
    {
        public override void Write(string message)
        {
            Console.Write(message);
        }
    }
}
