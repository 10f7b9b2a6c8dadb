/*
 * Base for controller requests; the address is one static field shared by every subclass, and it
 * stays null until SetUri runs, as Api.Initialize does.
 */
using System;

namespace API.Request
{
    public abstract class ControllerRequest : Request
    {
        private static Uri _objUri;

        public override Uri GetUri() => _objUri;

        public static void SetUri(Uri pUri)
        {
            _objUri = pUri;
        }
    }
}
