/*
 * Wraps the outcome of a platform API call in one of three states: success with an optional raw
 * body, failure holding an exception, or abort holding a message. IsSuccess is true only when
 * there is no error and no non-blank abort message. FromHttpResponseMessage turns an
 * HttpResponseMessage into one of these, pulling readable error text out of a JSON error body
 * through several fallbacks. The generic subclass adds a typed Result and can only be built
 * through its own Ok and Fail.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Pelbenor.Platform.Models;


namespace Pelbenor.Platform
{
    public class APIResponse
    {
        /// <summary>
        /// Uses the innermost exception, so a Fail wrapping nested exceptions reports the root
        /// cause's message; null when there is no Error.
        /// </summary>
        public string ErrorMessage => Error?.GetBaseException().Message;
        public bool IsSuccess => Error == null && !IsAborted;
        /// <summary>
        /// Whitespace-only abort text does not count, so Abort("  ") gives a response that reports
        /// success.
        /// </summary>
        public bool IsAborted => !string.IsNullOrWhiteSpace(AbortMessage);
        public Exception Error { get; protected set; }
        public string AbortMessage { get; private set; }
        public string ResponseRaw { get; set; }

        public override string ToString()
        {
            if (!IsSuccess)
            {
                return ErrorMessage;
            }

            return "Ok";
        }

        public static APIResponse Ok()
        {
            return new APIResponse();
        }

        public static APIResponse Ok(string rawResponse)
        {
            return new APIResponse() { ResponseRaw = rawResponse };
        }

        public static APIResponse Fail(Exception error)
        {
            return new APIResponse() { Error = error };
        }

        public static APIResponse Fail(string errorMessage)
        {
            return Fail(new Exception(errorMessage));
        }

        public static APIResponse Abort(string abortMessage)
        {
            return new APIResponse() { AbortMessage = abortMessage };
        }

        /// <summary>
        /// Any exception raised inside the try, including one from reading or parsing the body,
        /// ends in the final Fail that carries the status code and raw content.
        /// </summary>
        public static async Task<APIResponse> FromHttpResponseMessage(HttpResponseMessage response)
        {
            String content = null;
            //Henter ut feilmelding
            try
            {
                // A null response returns at once with a fixed message, since no status code
                // exists.
                if (response == null )
                {
                    return Fail("Ingen responsmelding");
                }

                content = await response.Content.ReadAsStringAsync();

                // Success bodies are passed through unparsed as ResponseRaw; only error bodies are
                // inspected as JSON.
                if (response.IsSuccessStatusCode)
                {
                    return Ok(content);
                }
                String errMsg = null;

                // Throws for a non-JSON error body, which sends control to the catch and the
                // raw-content fallback.
                JObject jOjn = JObject.Parse(content);

                // First attempt: take the text of every token the path query matches and join it
                // with ". ".
                IEnumerable<JToken> customerErrMsgs = jOjn.SelectTokens(".....Message");

                if (customerErrMsgs != null && customerErrMsgs.Count() > 0)
                {
                    errMsg = String.Join(". ", customerErrMsgs.Select(t => t.ToString()));
                }

                // Second fallback: the Message of every EntityValidationRule token that has
                // values, joined the same way; no matches give an empty string.
                if (String.IsNullOrWhiteSpace(errMsg))
                {
                    IEnumerable<JToken> validationRules = jOjn.SelectTokens("..EntityValidationRule");

                    errMsg = String.Join(". ", validationRules?.Where(c => c != null && c.HasValues).Select(c => c.Value<String>("Message")));
                }

                // Last fallback: deserialise the whole body as ResponseObject and use its full
                // message.
                if (String.IsNullOrWhiteSpace(errMsg))
                {
                    var respObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseObject>(content);

                    if (respObj != null)
                    {
                        errMsg = respObj.GetFullMessage();
                    }
                }

                // The status code leads the text, e.g. "Statuskode BadRequest. Name is required".
                return Fail($"Statuskode {response.StatusCode}. {errMsg}");
            }
            catch (Exception){ }

            // Reached only after an exception; content is still null if reading the body failed.
            return Fail($"Statuskode {response?.StatusCode}. {content}");
        }


    }

    public class APIResponse<T>: APIResponse
    {
        public T Result { get; protected set; }


        /// <summary>
        /// Private, so instances come only from the static factories below.
        /// </summary>
        private APIResponse()
        { }

        /// <summary>
        /// Hides the base Ok; Error stays null, so IsSuccess is true even for a null result.
        /// </summary>
        public static new APIResponse<T> Ok(T result)
        {
            return new APIResponse<T>() { Result = result };
        }
        
        public static new APIResponse<T> Fail(Exception error)
        {
            return new APIResponse<T>() { Error = error };
        }
    }

}
