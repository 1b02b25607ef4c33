/*
 * Wraps HTTP calls to the Fusion service, plus a callback handshake that lets a caller wait for a
 * reply pushed back later. GetClient builds a fresh HttpClient for each call and adds the static
 * SessionId header and, when given, a CallbackId header. CallServiceGet and CallServicePost send
 * the request. On a failed status they build an exception through
 * CreateExceptionFromResponseErrors, show it in a message box and throw it. InitializeSession sets
 * the static SessionId that every later request sends. InvokeScriptOnClient posts a script and
 * then blocks until InvocationCallbackContinue is called on the same instance, which is found
 * through the static CallbackHolders map by its CallbackId.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Threading.Tasks;

namespace BrateVia.Interop
{
    class FusionServiceClient
    {

        /// <summary>
        /// Static, so one value is shared by every instance and sent in the SessionId header of
        /// each non-initial request.
        /// </summary>
        public static string SessionId { get; set; }

        /// <summary>
        /// IsInitial leaves out the SessionId header; a null or empty CallbackId leaves out the
        /// CallbackId header.
        /// </summary>
        private HttpClient GetClient(bool IsInitial = false, string CallbackId = "") 
        {
            HttpClient thisClient = new HttpClient();
            
            thisClient.BaseAddress = new Uri(BrateVia.Helpers.SharedHelpers.FusionServiceAddress);
            if (!IsInitial)
            {
                thisClient.DefaultRequestHeaders.Add("SessionId", FusionServiceClient.SessionId);
            }

            if (!string.IsNullOrEmpty(CallbackId))
            {
                thisClient.DefaultRequestHeaders.Add("CallbackId", CallbackId);
            }

            return thisClient;
        }

        public async Task<string> CallServiceGet(string MethodName, string ParametersIn)
        {
            try
            {
                HttpClient thisClient = GetClient();

                thisClient.BaseAddress = new Uri(BrateVia.Helpers.SharedHelpers.FusionServiceAddress);
                // ParametersIn is appended to the query string as given, so callers must escape it
                // themselves, as InitializeSession does.
                HttpResponseMessage OutputData = await thisClient.GetAsync(new Uri(MethodName + "?" + ParametersIn, UriKind.Relative));
                if (!(OutputData.IsSuccessStatusCode))
                {
                    // A failed status shows a message box here and a second one in the catch
                    // below, because the thrown exception is caught and rethrown there.
                    Exception exceptReturn = await CreateExceptionFromResponseErrors(OutputData);
                    System.Windows.Forms.MessageBox.Show("Error - " + MethodName + "  - " + exceptReturn.ToString());
                    throw exceptReturn;
                }

                return await OutputData.Content.ReadAsStringAsync();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show("CallServiceGet " + MethodName + ": " + Ex.Message);
                throw Ex;
            }
        }

        public async Task<string> CallServicePost(string MethodName, object ParametersIn, string CallbackId = "")
        {
            HttpClient thisClient = GetClient(false, CallbackId);
            // PostAsJsonAsync serializes ParametersIn as JSON, so a string argument goes out as a
            // JSON string literal rather than raw text. This method has no catch, so a failed
            // status shows only one message box.
            HttpResponseMessage OutputData = await thisClient.PostAsJsonAsync(new Uri( MethodName, UriKind.Relative) , ParametersIn);
            if (!(OutputData.IsSuccessStatusCode))
            {
                    Exception exceptReturn = await CreateExceptionFromResponseErrors(OutputData);
                    System.Windows.Forms.MessageBox.Show("Error - " + MethodName + "  - " + exceptReturn.ToString());
                    throw exceptReturn;
                }
                return await OutputData.Content.ReadAsStringAsync();
        }

        public async Task<string> InitializeSession(string _SessionId, string ConnectionId, string SYSPROXml)
        {
            // Set before the GET so that the client built by GetClient already carries the new
            // session id.
            FusionServiceClient.SessionId = _SessionId;
            return await this.CallServiceGet("api/UXPushWeb/InitializeSession", "SessionId=" + Uri.EscapeDataString(FusionServiceClient.SessionId) + "&ConnectionId=" + Uri.EscapeDataString(ConnectionId) + "&SYSPROXml=" + Uri.EscapeDataString(SYSPROXml));
        }

        public async Task<string> InvokeScriptOnClient(string RawScript)
        {
            string CallbackId = Guid.NewGuid().ToString();
            // The callback is registered and the event reset before the post, so a reply that
            // arrives before the post returns is kept, and an earlier call's reply is not.
            FusionServiceClient.CallbackHolders.Add(CallbackId, this);
            threadHolder.Reset();
            await this.CallServicePost("api/UXPushWeb/InvokeScript", RawScript, CallbackId);
            // Blocks the calling thread with no timeout until InvocationCallbackContinue sets the
            // event; the value stored there is then returned.
            threadHolder.WaitOne();
            FusionServiceClient.CallbackHolders.Remove(CallbackId);

            return threadReturnValue;
        }

        /// <summary>
        /// One event and one return value per instance, shared by every InvokeScriptOnClient call
        /// made on it.
        /// </summary>
        private ManualResetEvent threadHolder = new ManualResetEvent(false);
        public static Dictionary<string, FusionServiceClient> CallbackHolders = new Dictionary<string, FusionServiceClient>();
        private string threadReturnValue;

        /// <summary>
        /// Writes the reply before calling Set, so the thread released in InvokeScriptOnClient
        /// reads the new value.
        /// </summary>
        public void InvocationCallbackContinue(string CallbackValue)
        {
            threadReturnValue = CallbackValue;
            threadHolder.Set();
        }

        public async Task<string> InitializeHtmlForScreen(string RawJson)
        {
            return await this.CallServicePost("api/UXPushWeb/InitializeHtmlForScreen", RawJson);
        }

        public async Task<string> InitializeHtmlForDesignerScreen(string RawJson)
        {
            return await this.CallServicePost("api/UXPushWeb/InitializeHtmlForDesignerScreen", RawJson);
        }

        public async Task<string> InitializeHtmlForModal(string RawJson)
        {
            return await this.CallServicePost("api/UXPushWeb/InitializeHtmlForModal", RawJson);
        }

        public async Task<string> RenderHtmlAndSend(string RawJson)
        {
            return await this.CallServicePost("api/UXPushWeb/RenderHtmlAndSend", RawJson);
        }

        public async Task<string> SetAvailableFields(string RawJson)
        {
            return await this.CallServicePost("api/UXPushWeb/SetAvailableFields", RawJson);
        }

        private async Task<Exception> CreateExceptionFromResponseErrors(HttpResponseMessage response)
        {
            // For a 400 the response body replaces this text; other statuses give, for a 404 with
            // reason "Not Found", "Http Response Code:  NotFound - Not Found".
            string exceptionContext = "Http Response Code:  " + response.StatusCode + " - " + response.ReasonPhrase;
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                exceptionContext = await response.Content.ReadAsStringAsync();
            }

            return new Exception(exceptionContext);
        }
    }
}
