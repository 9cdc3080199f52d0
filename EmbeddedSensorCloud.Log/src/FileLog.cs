/*
 * Appends each message to the file named at construction, opening it anew on every call and
 * creating it if absent.
 */
using System.IO;

namespace EmbeddedSensorCloud.Log
{
    public sealed class FileLog : LogBase
    {
        private readonly string filePath;

        public FileLog(string filePath)
        {
            this.filePath = filePath;
        }

        public override void Write(string message)
        {
            // Exceptions from the append are swallowed, so a failed write drops that message
            // without notice.
            try
            {
                File.AppendAllText(this.filePath, message);
            }
            catch
            {
            }
        }
    }
}
