/*
 * Wraps each account-service operation as an async method that names an endpoint, hands the
 * request object to sendRequest and deserializes the returned JSON text into the matching response
 * type. sendRequest is the only code that touches the network: it builds a fresh HttpClient per
 * call, serializes the request to JSON, posts it relative to baseUrl and returns the body text
 * only for a success status. A non-success status or an exception during the post produces an
 * empty string instead. The methods share no mutable state beyond the base URL, so they can be
 * called in any order.
 */
using System;
using System.Net.Http;
using GalvavelWebAdmin.ApiStructs;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace MelbeNor.Logic.Models
{
    public class WebApiClient
    {
        // The root of the api url; the application's appSettings key ApiBaseUrl replaces it
        private String baseUrl = System.Configuration.ConfigurationManager.AppSettings["ApiBaseUrl"] ?? "https://admin.clientportal.example/ClientApi/";


        /// <summary>
        /// Each wrapper follows the same pattern: it pairs a fixed endpoint name with its request
        /// and response types, then deserializes whatever text sendRequest returns, including the
        /// empty string it returns on failure.
        /// </summary>
        public virtual async Task<RegisterUserResp> registerUser(RegisterUserReq req)
        {
            string url = "RegisterUser";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<RegisterUserResp>(resultJSON);
        }


        public virtual async Task<RegisterUserVerifyResp> registerUserVerify(RegisterUserVerifyReq req)
        {
            String url = "RegisterUserVerify";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<RegisterUserVerifyResp>(resultJSON);
        }



        public virtual async Task<RegisterUserSendVerificationResp> registerUserSendVerification(RegisterUserSendVerificationReq req)
        {
            String url = "RegisterUserSendVerification";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<RegisterUserSendVerificationResp>(resultJSON);
        }



        public virtual async Task<GetUserResp> getUser(GetUserReq req)
        {
            String url = "GetUser";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<GetUserResp>(resultJSON);
        }




        public virtual async Task<CheckVersionResp> checkVersion(CheckVersionReq req)
        {
            String url = "CheckVersion";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<CheckVersionResp>(resultJSON);
        }




        public virtual async Task<ChangePasswordResp> changePassword(ChangePasswordReq req)
        {
            String url = "ChangePassword";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<ChangePasswordResp>(resultJSON);
        }




        /// <summary>
        /// The local method name differs from the endpoint it posts to, RemoveUserPcLink.
        /// </summary>
        public virtual async Task<RemoveUserPcLinkResp> logout(RemoveUserPcLinkReq req)
        {
            String url = "RemoveUserPcLink";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<RemoveUserPcLinkResp>(resultJSON);
        }




        public virtual async Task<LostPasswordResp> lostPassword(LostPasswordReq req)
        {
            String url = "LostPassword";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<LostPasswordResp>(resultJSON);
        }




        public virtual async Task<LostPasswordSendVerificationResp> lostPasswordSendVerification(LostPasswordSendVerificationReq req)
        {
            String url = "LostPasswordSendVerification";

            string resultJSON = await this.sendRequest(req, url);

            return new JavaScriptSerializer().Deserialize<LostPasswordSendVerificationResp>(resultJSON);
        }




        /// <summary>
        /// Accepts any ReqResp, so every request type goes through the same serialization and error
        /// handling.
        /// </summary>
        public virtual async Task<String> sendRequest(ReqResp reqObject, string url)
        {
            // A new client is created for each call and disposed when the using block ends, so no
            // connection state carries over between requests.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(this.baseUrl);
                // Clearing first leaves JSON as the only accepted media type.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                try
                {
                    // The request body is the UTF-8 JSON form of reqObject. Serialization happens
                    // inside the try, so a failure there is caught as well.
                    var response = await client.PostAsync(url, new StringContent(new JavaScriptSerializer().Serialize(reqObject), System.Text.Encoding.UTF8, "application/JSON"));

                    // A non-success status skips the body and falls through to the empty-string
                    // return.
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached on both a non-success status and a caught exception, so callers cannot tell
            // these two cases apart from the result.
            return "";
        }
    }
}
