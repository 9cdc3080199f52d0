/*
 * Exception for server errors whose text shows its own message and any inner exception's message.
 */
using System;

namespace EmbeddedSensorCloud.Core.Server {
    public class ServerException : Exception {
        public ServerException() : this("Server exception occured") { }
        public ServerException(string message) : this(message, null) { }
        public ServerException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// With an inner exception this returns, e.g., "Bind failed:" then a line break and "   *
        /// Denied *". Stack traces are omitted.
        /// </summary>
        public override string ToString() {
            if (InnerException != null) {
                return string.Format("{0}:{1}   * {2} *", Message, Environment.NewLine, InnerException.Message);
            } else {
                return Message;
            }
        }
    }
}
