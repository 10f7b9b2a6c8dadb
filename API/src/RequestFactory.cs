/*
 * Sends a request synchronously by creating a fresh ApiRequest per call, and returns its reply
 * parsed as R.
 */
using API.Request;
using API.Response;

namespace API
{
    public interface IRequestFactory
    {
        R Send<R>(API.Request.Request pRequest) where R : API.Response.IResponse;
    }

    public class RequestFactory : IRequestFactory
    {
        public R Send<R>(Request.Request pRequest) where R : IResponse
        {
            return new ApiRequest<R>().Send(pRequest);
        }
    }
}
