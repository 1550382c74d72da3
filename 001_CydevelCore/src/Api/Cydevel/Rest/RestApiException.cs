/*
 * Turns an HTTP response into an exception, reading the body and pulling a message and an optional
 * detail out of it when the body is JSON. The constructor blocks until the whole body has been
 * read.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    public sealed class RestApiException : Exception
    {
        public string ApiMessage { get; }

        public string ApiMessageDetail { get; }

        public HttpStatusCode? ApiHttpStatusCode { get; }

        public string ApiHttpStatusCodeDescription { get; }

        public string ResponseString { get; }

        public override string Message { get; }

        public RestApiException(HttpResponseMessage restResponse)
        {
            ApiHttpStatusCode = restResponse.StatusCode;
            ApiHttpStatusCodeDescription = restResponse.ReasonPhrase;
            // Task.Run keeps the blocking wait on Result from running on the caller's
            // synchronization context.
            ResponseString = Task.Run(() => restResponse.Content.ReadAsStringAsync()).Result;
            try
            {
                var errorObject = JObject.Parse(ResponseString);
                // A body that is not a JSON object, or an object with no message, ends in the
                // catch, where the whole raw text becomes ApiMessage.
                ApiMessage = errorObject.GetValue("message").ToString();
                if (errorObject.TryGetValue("messageDetail", out var messageDetail))
                    ApiMessageDetail = messageDetail.ToString();
            }
            catch
            {
                ApiMessage = ResponseString;
            }

            // Message replaces the base text with the whole response serialized as JSON, followed
            // by the stack trace.
            Message = $"Response object: {JsonConvert.SerializeObject(restResponse)} \n \n StackTrace: {StackTrace}";
        }
    }
}
