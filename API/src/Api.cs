/*
 * Call before sending any controller request: it stores the address that all controller requests
 * share, and sets the process-wide connection limit and certificate check, which accepts only
 * certificates with no policy errors.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using API.Request;

namespace API
{
    public static class Api
    {
        public static void Initialize(Uri pControllerUri)
        {
            ControllerRequest.SetUri(pControllerUri);

            ServicePointManager.DefaultConnectionLimit = 8192;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
