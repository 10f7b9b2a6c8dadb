using API.Request;
using API.Response;

namespace API
{
    public delegate void RequestComplete<T>(T pResponse);

    /// <summary>
    /// Wraps one Sender per instance; the event fires once per asynchronous send.
    /// </summary>
    public class ApiRequest<T> where T : IResponse
    {
        public event RequestComplete<T> requestComplete;

        readonly Sender<T> _objSender;
        int _intPendingSends;

        public ApiRequest()
        {
            _objSender = new Sender<T>();
        }

        public T Send(Request.Request pRequest)
        {
            return _objSender.Send(pRequest.GetUri(), pRequest.Params);
        }

        public void SendAsync(Request.Request pRequest)
        {
            // The handler is attached by the first pending call and removed with the last
            // completion, so overlapping sends each raise one callback with their own response.
            if (System.Threading.Interlocked.Increment(ref _intPendingSends) == 1)
                _objSender.apiRequestComplete += new ApiRequestComplete<T>(_objSender_apiRequestComplete);
            _objSender.SendAsync(pRequest.GetUri(), pRequest.Params);
        }

        void _objSender_apiRequestComplete(T pResponse)
        {
            if (System.Threading.Interlocked.Decrement(ref _intPendingSends) == 0)
                _objSender.apiRequestComplete -= new ApiRequestComplete<T>(_objSender_apiRequestComplete);

            if (requestComplete != null)
                requestComplete(pResponse);
        }
    }
}
