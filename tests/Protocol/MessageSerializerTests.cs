/*
 * Round-trips messages through the serializer to check three things: replies and requests whose
 * constructors get in the way of plain deserialization come back with every field, and a frame
 * that names an unknown type is refused with a SerializationException.
 */
using System;
using System.Collections.Generic;
using IO;
using Messaging.Enum;
using Messaging.Response;
using Messaging.Serialization;
using Xunit;
using Requests = SoldeLor.Messaging.Messages.Request;
using Responses = SoldeLor.Messaging.Messages.Response;

namespace SoldeLor.Tests.Protocol
{
    public class MessageSerializerTests
    {
        /// <summary>
        /// Serializes, deserializes and casts back to the sent type, so reading back the wrong type
        /// fails as an invalid cast.
        /// </summary>
        private static T RoundTrip<T>(T message) => (T)MessageSerializer.Deserialize(MessageSerializer.Serialize(message));

        [Fact]
        public void AReplyWhoseJsonConstructorSetsSuccessKeepsTheStatusItWasSentWith()
        {
            Guid id = Guid.NewGuid();

            Responses.GetLock reply = RoundTrip(new Responses.GetLock(id, ResponseCode.Locked));

            Assert.Equal(id, reply.TaskID);
            Assert.Equal(ResponseCode.Locked, reply.Status);
        }

        [Fact]
        public void MessagesWithoutAParameterlessConstructorReadBackWhole()
        {
            // One constructor that runs with default arguments (its list field initialised).
            var paths = RoundTrip(new Requests.GetNodeMultiple(Guid.NewGuid(), new List<string> { "a//b/", "c" }, "ws"));
            // The paths read back normalized, so the doubled and trailing slashes in "a//b/" give
            // "a/b".
            Assert.Equal(new[] { "a/b", "c" }, paths.RelativePaths);

            // One constructor that throws on a missing node: created empty, then filled.
            var add = RoundTrip(new Requests.AddDirectory(Guid.NewGuid(), new DirectoryNode { Hidden = true }, "ws"));
            Assert.True(add.Node.Hidden);
            // The node reads back with its Directory type alongside the flag set on it.
            Assert.Equal(NodeType.Directory, add.Node.Type);

            // Several constructors, none marked: the shortest one is used.
            var problems = RoundTrip(new SyncResponseMessage(Guid.NewGuid(), ResponseCode.Conflict, new Dictionary<string, ResponseCode> { ["x"] = ResponseCode.Locked }));
            // The per-path status map survives the round trip.
            Assert.Equal(ResponseCode.Locked, problems.ProblemPaths["x"]);
        }

        [Fact]
        public void AFrameThatIsNoEnvelopeIsRefused()
        {
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => MessageSerializer.Deserialize(System.Text.Encoding.UTF8.GetBytes("{\"Type\":\"No.Such.Type, Nowhere\",\"Message\":{}}")));
        }
    }
}
