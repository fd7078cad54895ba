/*
 * Turns message objects into UTF-8 bytes of the form "Full.Type.Name|json" and back, for both
 * TestingClient and TestingServer. EncodeMessage writes the runtime type name and then the
 * System.Text.Json output. DecodeMessage splits the text at the first '|', checks the type through
 * ResolveMessageType and deserializes the rest. Before encoding, an exception inside a
 * DefaultResponseMessage is copied into a chain of EncodableException objects, and
 * EncodableExceptionConverter reads and writes that form.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.UITestingHelper
{
    public class MessageEncoder
    {
        /// <summary>
        /// The message must not be null, because its GetType is taken. A PingMessage, for example,
        /// encodes as "DotVVM.Integration.VisualStudio.UITestingHelper.Messages.PingMessage|{}".
        /// </summary>
        public byte[] EncodeMessage(object message)
        {
            object encodableMessage = message;
            // Only an exact DefaultResponseMessage is rewritten, not a subclass. The converter's
            // Write casts to EncodableException, so an exception left in any other form would fail
            // there.
            if (message.GetType() == typeof(Messages.DefaultResponseMessage) && ((Messages.DefaultResponseMessage)message).Exception is Exception ex)
            {
                encodableMessage = new Messages.DefaultResponseMessage()
                {
                    Exception = StripException(ex)
                };
            }
            // The name is taken from the original message, but the replacement has the same type,
            // so decoding still resolves it.
            var text = message.GetType().FullName + "|" + JsonSerializer.Serialize(encodableMessage);
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Copies the chain recursively, one EncodableException per level, and turns a null Message
        /// into an empty string. The private _stackTrace field of Exception is read by reflection
        /// and kept on the copy.
        /// </summary>
        private EncodableException StripException(Exception message)
        {
            var stackTrace = typeof(Exception).GetField("_stackTrace", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(message);

            return new EncodableException(message.Message ?? "", (message.InnerException != null)
                    ? StripException(message.InnerException)
                    : null)
            {
                EncodableStackTraceString = message.StackTrace ?? "",
                EncodableStackTrace = stackTrace
            };
        }

        /// <summary>
        /// An exception whose message, inner exception and stack trace text are also public
        /// settable properties. System.Text.Json builds it through the parameterless constructor
        /// and fills only settable properties, so Exception's own read-only values would not come
        /// back. TestingClient copies these properties into the base fields after decoding.
        /// </summary>
        [Serializable]
        public class EncodableException : Exception, ISerializable
        {
            public EncodableException()
            {

            }

            public EncodableException(string message, EncodableException ex) : base(message, ex)
            {
                this.EncodableMessage = message;
                this.EncodableInnerException = ex;
            }

            public string EncodableStackTraceString { get; set; }
            // The runtime's raw trace object is not JSON data and means nothing in another process.
            [JsonIgnore]
            public object EncodableStackTrace { get; set; }
            public EncodableException EncodableInnerException { get; set; }
            public string EncodableMessage { get; set; }

            /// <summary>
            /// Used by formatters that work through ISerializable; System.Text.Json does not call
            /// it. The names written here must match the ones read in the constructor below.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue(nameof(EncodableStackTraceString), EncodableStackTraceString);
                info.AddValue(nameof(EncodableMessage), EncodableMessage);
                info.AddValue(nameof(EncodableStackTrace), EncodableStackTrace);
                info.AddValue(nameof(EncodableInnerException), EncodableInnerException);
            }

            public EncodableException(SerializationInfo info, StreamingContext context)
            {
                EncodableStackTrace = info.GetValue(nameof(EncodableStackTrace), typeof(object));
                EncodableStackTraceString = (string)info.GetValue(nameof(EncodableStackTraceString), typeof(string));
                EncodableInnerException = (EncodableException)info.GetValue(nameof(EncodableInnerException), typeof(EncodableException));
                EncodableMessage = (string)info.GetValue(nameof(EncodableMessage), typeof(string));
            }
        }

        /// <summary>
        /// Carries an exception property as the EncodableException it was stripped to, so that
        /// the receiving side gets the message and the stack trace text back.
        /// </summary>
        public class EncodableExceptionConverter : JsonConverter<Exception>
        {
            /// <summary>
            /// A decoded Exception property therefore holds an EncodableException or null, and
            /// TestingClient's cast relies on that.
            /// </summary>
            public override Exception Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return JsonSerializer.Deserialize<EncodableException>(ref reader, options);
            }

            public override void Write(Utf8JsonWriter writer, Exception value, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, (EncodableException)value, options);
            }
        }

        public object DecodeMessage(byte[] messageBytes)
        {
            var message = Encoding.UTF8.GetString(messageBytes.ToArray());

            // If there is no '|', IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException. Only the first '|' splits the text, so a '|' inside the
            // JSON stays part of it.
            var typeName = message.Substring(0, message.IndexOf('|'));
            var messageText = message.Substring(typeName.Length + 1);
            var type = ResolveMessageType(typeName);
            var msg = JsonSerializer.Deserialize(messageText, type);

            return msg;
        }

        /// <summary>
        /// Any other name must be a concrete, non-interface type of this assembly in the Messages
        /// namespace. An unknown name throws from GetType, and a type outside that namespace throws
        /// TypeLoadException.
        /// </summary>
        private static Type ResolveMessageType(string typeName)
        {
            // Besides the messages, handlers answer with a plain value: a build's result or a new project's name.
            if (typeName == typeof(bool).FullName || typeName == typeof(string).FullName)
            {
                return Type.GetType(typeName);
            }
            var messagesNamespace = typeof(Messages.PingMessage).Namespace;
            var type = typeof(MessageEncoder).Assembly.GetType(typeName, true);
            if (type.Namespace != messagesNamespace || type.IsAbstract || type.IsInterface)
            {
                throw new TypeLoadException($"Type '{typeName}' is not a message type.");
            }
            return type;
        }
    }
}
