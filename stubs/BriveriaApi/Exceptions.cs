// Stand-in for the maker's web-API library (BriveriaApi): the exceptions its service calls throw and the plug-in
// catches.
using System;

namespace BriveriaApi
{
    /// <summary>The service could not be reached or answered with an HTTP error.</summary>
    public class HttpResponseException : Exception
    {
        public HttpResponseException(string message) : base(message)
        {
        }
    }

    /// <summary>The service answered, with a status that is not success (StatusCode names it).</summary>
    public class IncorrectResponseStatusException : Exception
    {
        public string StatusCode { get; }

        public IncorrectResponseStatusException(string statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    /// <summary>The service answered success with nothing in it.</summary>
    public class NoDataException : Exception
    {
        public NoDataException(string message) : base(message)
        {
        }
    }
}
