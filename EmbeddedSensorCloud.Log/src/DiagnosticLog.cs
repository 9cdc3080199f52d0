/*
 * Passes log text to Debug.Write, which builds without the DEBUG symbol leave out.
 */
using System.Diagnostics;

namespace EmbeddedSensorCloud.Log
{
    public sealed class DiagnosticLog : LogBase
    {
        public override void Write(string message)
        {
            Debug.Write(message);
        }

    }
}
