/*
 * Base for storage requests, with its own static address kept apart from the controller's; GetUri
 * returns null until SetUri is called.
 */
using System;

namespace API.Request
{
    public abstract class StorageRequest : Request
    {
        private static Uri _objUri;

        public override Uri GetUri() => _objUri;

        public static void SetUri(Uri pUri)
        {
            _objUri = pUri;
        }
    }
}
