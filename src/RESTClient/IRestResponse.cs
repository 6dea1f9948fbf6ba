using System;
using System.Linq;
using System.Net;

namespace RESTClient
{
    // Summary:
    //     Interface for REST Response
    //
    // Type parameters:
    //   T:
    public interface IRestResponse<T>
    {
        //
        // Summary:
        //     Indicates if API call timed out or failed
        bool IsError { get; }
        //
        // Summary:
        //     Detailed error message if IsError is true
        string ErrorMessage { get; }
        //
        // Summary:
        //     Request URL
        string Url { get; }
        //
        // Summary:
        //     Response HTTP Status Code
        HttpStatusCode StatusCode { get; }
        //
        // Summary:
        //     Response data - raw text content
        string Content { get; }
        //
        // Summary:
        //     Data object parsed from response content
        T Data { get; }
    }
}
