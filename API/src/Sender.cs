/*
 * Posts a request's parameters as an HTML form with WebClient and decodes the UTF-8 reply into T
 * through ResponseFactory. Send blocks and returns the result, while SendAsync returns at once and
 * delivers the result through the completion handler. Both raise apiRequestComplete, so
 * subscribers also see synchronous results. Every failure becomes a T with Status.Error, so T
 * needs a public (Status, string) constructor.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using API.Response;

namespace API
{
    public delegate void ApiRequestComplete<T>(T pResponse) where T : IResponse;

    internal class Sender<T> where T : IResponse
    {
        public event ApiRequestComplete<T> apiRequestComplete;

        public T Send(Uri pUri, NameValueCollection pParams)
        {
            T objResult;

            try
            {
                // A new WebClient per call, disposed when the synchronous upload returns.
                using (var objClient = new WebClient())
                {
                    objClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(Client_UploadValuesCompleted);
                    objResult = GetResponse(objClient.UploadValues(pUri, pParams));
                }
            }
            catch (Exception objException)
            {
                // Network failures and non-success HTTP codes, thrown as WebException, become an
                // Error result with the exception's message.
                objResult = (T)Activator.CreateInstance(typeof(T), Status.Error, objException.Message);
            }

            if (apiRequestComplete != null)
                apiRequestComplete(objResult);

            return objResult;
        }

        public void SendAsync(Uri pUri, NameValueCollection pParams)
        {
            try
            {
                // Disposed in the completion handler, once the upload has finished.
                var objClient = new WebClient();
                objClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(Client_UploadValuesCompleted);
                objClient.UploadValuesAsync(pUri, pParams);
            }
            catch (Exception objException)
            {
                // Reached only when starting the upload throws synchronously, such as with a null
                // address; later failures arrive in the completion handler.
                if (apiRequestComplete != null)
                    apiRequestComplete((T)Activator.CreateInstance(typeof(T), Status.Error, objException.Message));
            }
        }

        void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            (sender as WebClient).UploadValuesCompleted -= new UploadValuesCompletedEventHandler(Client_UploadValuesCompleted);
            (sender as WebClient).Dispose();

            // A failed upload has no Result; it becomes a T with Status.Error.
            if (apiRequestComplete != null)
                apiRequestComplete(e.Error != null
                    ? (T)Activator.CreateInstance(typeof(T), Status.Error, e.Error.Message)
                    : GetResponse(e.Result));
        }

        T GetResponse(byte[] pResponse)
        {
            try
            {
                // A malformed or empty body does not throw here, because ResponseFactory already
                // turns it into an Error result.
                return ResponseFactory.CreateFromXml<T>(Encoding.UTF8.GetString(pResponse));
            }
            catch (ApiException exception)
            {
                return (T)Activator.CreateInstance(typeof(T), exception.Status, exception.Message);
            }
        }
    }
}
