// Stand-in for the maker's web-API library (BriveriaApi): the runner of service requests. Each request class
// (GetOwnershipOnly, RegisterProductApi, PostBriveriaPurchasePaymentToMMwPromoCodeSegment) answers from the local
// store; GetResults runs it and hands back the answer as the type the caller asks for.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Api
{
    /// <summary>The common base of the request objects that ApiUtility.GetResults runs.</summary>
    public abstract class ApiRequest
    {
        internal ApiRequest()
        {
        }

        internal abstract Task<object> Execute();
    }

    public static class ApiUtility
    {
        public static async Task<T> GetResults<T>(object request)
        {
            if (!(request is ApiRequest apiRequest))
            {
                throw new ArgumentException("Not a request of this library: " + request, nameof(request));
            }
            object result = await apiRequest.Execute();
            if (result is T typed)
            {
                return typed;
            }
            if (result is JToken token)
            {
                return token.ToObject<T>();
            }
            return (T)Convert.ChangeType(result, typeof(T));
        }
    }

    public static class MSGSetting
    {
        /// <summary>Formatted into the services' base addresses: empty, the stand-in has no development servers.</summary>
        public static string MSG_isDev = string.Empty;
    }
}
