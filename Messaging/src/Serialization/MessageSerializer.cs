using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Messaging.Serialization
{
    /// <summary>
    /// Puts one message into one frame (UTF-8 JSON of an Envelope) and reads it back. Only the
    /// JSON format exists; a type is found again by its name and assembly, so both sides must
    /// have the assembly that declares it.
    /// </summary>
    public static class MessageSerializer
    {
        public const string JsonFormat = "JSON";

        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new MessageContractResolver(),
            NullValueHandling = NullValueHandling.Include,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        });

        public static byte[] Serialize(object pMessage)
        {
            if (pMessage == null)
            {
                throw new ArgumentNullException(nameof(pMessage));
            }

            Type type = pMessage.GetType();
            var envelope = new Envelope
            {
                Type = type.FullName + ", " + type.Assembly.GetName().Name,
                Message = JToken.FromObject(pMessage, serializer)
            };

            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(envelope));
        }

        /// <summary>
        /// Throws SerializationException when the frame is not an envelope or its type is unknown.
        /// </summary>
        public static object Deserialize(byte[] pData)
        {
            Envelope envelope;
            try
            {
                envelope = JsonConvert.DeserializeObject<Envelope>(Encoding.UTF8.GetString(pData));
            }
            catch (JsonException ex)
            {
                throw new SerializationException("Frame is not a message envelope: " + ex.Message, ex);
            }

            if (envelope?.Type == null || envelope.Message == null)
            {
                throw new SerializationException("Frame is not a message envelope.");
            }

            Type type = ResolveType(envelope.Type);
            if (type == null)
            {
                throw new SerializationException("Unknown message type [" + envelope.Type + "].");
            }

            try
            {
                return envelope.Message.ToObject(type, serializer);
            }
            catch (JsonException ex)
            {
                throw new SerializationException("Message of type [" + envelope.Type + "] could not be read: " + ex.Message, ex);
            }
        }

        private static Type ResolveType(string pTypeName)
        {
            Type type = Type.GetType(pTypeName, false);
            if (type != null)
            {
                return type;
            }

            // An assembly loaded from elsewhere (Assembly.LoadFrom) is not found by name, so look
            // through the loaded ones.
            string fullName = pTypeName.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// A message class with neither a parameterless nor a [JsonConstructor] constructor is
        /// built through its public constructor with the fewest parameters, given default arguments (so its field
        /// initializers run) and then filled through its properties; when that constructor
        /// throws on the missing arguments, the object is created empty instead.
        /// </summary>
        private class MessageContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);

                ConstructorInfo[] constructors = objectType.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
                bool hasDefault = constructors.Any(c => c.GetParameters().Length == 0);
                bool hasJsonConstructor = objectType
                    .GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Any(c => c.IsDefined(typeof(JsonConstructorAttribute), true));

                if (!hasDefault && !hasJsonConstructor && constructors.Length > 0 && !objectType.IsAbstract
                    && objectType.Namespace != null && !objectType.Namespace.StartsWith("System"))
                {
                    ConstructorInfo constructor = constructors.OrderBy(c => c.GetParameters().Length).First();
                    object[] defaults = constructor.GetParameters()
                        .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                        .ToArray();
                    contract.DefaultCreator = () =>
                    {
                        try
                        {
                            return constructor.Invoke(defaults);
                        }
                        catch (TargetInvocationException)
                        {
                            return FormatterServices.GetUninitializedObject(objectType);
                        }
                    };
                    contract.DefaultCreatorNonPublic = false;
                }

                return contract;
            }
        }
    }
}
