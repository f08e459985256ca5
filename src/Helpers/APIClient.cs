/*
 * Posts a SendGridEmailModel as JSON with a bearer API key and returns whether the send succeeded.
 * On failure, ErrorMessage says why. For an error response it holds the messages from SendGrid's
 * "errors" array, or the raw body when that array cannot be read, followed by the status code. For
 * an exception it holds the exception's message, and the exception is tracked.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ExpressDriver.DataModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExpressDriver.Helpers
{
    /// <summary>
    /// Sends mail through SendGrid's v3 API. The endpoint is AppConstant.SENDGRID_SENDEMAIL_URL
    /// unless the SENDGRID_SENDEMAIL_URL setting (environment variable) names another.
    /// </summary>
    public class APIClient
    {
        /// <summary>
        /// Set only on failure; a later successful send leaves the previous message in place.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public async Task<bool> SendEmail(SendGridEmailModel email)
        {
            // nameof gives the text "SENDGRID_SENDEMAIL_URL", so an environment variable of that
            // name replaces the constant.
            string url = Environment.GetEnvironmentVariable(nameof(AppConstant.SENDGRID_SENDEMAIL_URL)) ?? AppConstant.SENDGRID_SENDEMAIL_URL;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppConstant.SENDGRID_API_KEY);
                    var content = new StringContent(JsonConvert.SerializeObject(email), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    string body = await response.Content.ReadAsStringAsync();
                    // A body {"errors":[{"message":"a"},{"message":"b"}]} with status 400 gives "a
                    // b (400)".
                    ErrorMessage = string.Format("{0} ({1})", ReadErrors(body), (int)response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Crashes.TrackError(ex);
            }
            return false;
        }

        private static string ReadErrors(string body)
        {
            try
            {
                // When "errors" is missing or is not an array, the cast gives null and the raw
                // body is returned.
                var errors = JObject.Parse(body)["errors"] as JArray;
                if (errors != null && errors.Count > 0)
                {
                    return string.Join(" ", errors.Select(error => (string)error["message"]));
                }
            }
            catch (JsonException)
            {
            }
            return body;
        }
    }
}
