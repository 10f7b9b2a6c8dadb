/*
 * Base of every request: its form parameters start with Task set to the runtime class name, so a
 * Logon sends Task=Logon.
 */
using System;
using System.Collections.Specialized;

namespace API.Request
{
    public abstract class Request
    {
        public abstract Uri GetUri();
        public NameValueCollection Params { get; set; }

        public Request()
        {
            Params = new NameValueCollection {
                { "Task", GetType().Name },
            };
        }
    }
}
