using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Messaging
{
    /// <summary>
    /// Loads the assemblies that hold message actions and registers each action for its message
    /// type, process-wide; MessageHandler looks them up here.
    /// </summary>
    public class MessageProvider
    {
        private static readonly ConcurrentDictionary<Type, Type> actions = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// Returns the action types found. An assembly that cannot be loaded throws.
        /// </summary>
        public List<Type> Load(List<AssemblyName> pAssemblies)
        {
            var found = new List<Type>();
            foreach (AssemblyName name in pAssemblies)
            {
                Assembly assembly = Assembly.Load(name);
                found.AddRange(this.Load(assembly));
            }

            return found;
        }

        public List<Type> Load(Assembly pAssembly)
        {
            var found = new List<Type>();
            foreach (Type type in pAssembly.GetTypes().Where(t => !t.IsAbstract && typeof(IMessageAction).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var action = (IMessageAction)Activator.CreateInstance(type);
                actions[action.MessageType] = type;
                found.Add(type);
            }

            return found;
        }

        /// <summary>
        /// The action for the message type, or for its nearest base type that has one; null when
        /// none is registered.
        /// </summary>
        public static IMessageAction GetAction(Type pMessageType)
        {
            for (Type type = pMessageType; type != null; type = type.BaseType)
            {
                if (actions.TryGetValue(type, out Type actionType))
                {
                    return (IMessageAction)Activator.CreateInstance(actionType);
                }
            }

            return null;
        }
    }
}
