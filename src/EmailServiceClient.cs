/*
 * Sends an email request for a given application and returns the service's parsed reply. SendEmail
 * builds the URL from the per-application settings and serializes the model as camel-case JSON.
 * Under one lock it sets the shared client's headers and starts the POST, then awaits the reply
 * and deserializes its body into a Response. The settings, header and URL helpers here repeat
 * those of BaseClient and hide them, so calls inside this class use these copies.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using GALREVAN.EmailService.Client.Configs;
using GALREVAN.EmailService.Models;
using GALREVAN.Framework.Configuration;
using GALREVAN.Framework.ApiUtils.Responses;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GALREVAN.EmailService.Client
{
    public class EmailServiceClient : BaseClient, IEmailServiceClient
    {
        /// <summary>
        /// Relative path; it is appended to ServiceBaseUrl, and SendEmail adds "/send".
        /// </summary>
        private string baseUrl = "/v1/emails";
        /// <summary>
        /// A lock object private to this instance, used only around the header setup and the start
        /// of the request in SendEmail.
        /// </summary>
        private readonly object headersLock = new object();

        public EmailServiceClient(IConfiguration configuration, EmailServiceClientSettings settings) : base(configuration, settings)
        {
        }

        public async Task<Response> SendEmail(Guid applicationId, EmailRequestModel model)
        {
            string url = BuildUrl(applicationId, baseUrl + "/send");
            // New serializer settings are made on each call; camel case turns a property named
            // Subject into subject.
            var settings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            var data = new StringContent(JsonConvert.SerializeObject(model, settings), Encoding.UTF8, "application/json");
            // Headers live on the shared Client. Under the singleton registration, calls for
            // different applications rewrite them in turn, so each call sets them and starts its
            // post, which copies them into the request, under one lock.
            Task<HttpResponseMessage> sending;
            lock (headersLock)
            {
                BuildHttpClient(applicationId);
                sending = Client.PostAsync(url, data);
            }
            // Awaited outside the lock, so a slow reply does not hold up other sends. The status
            // code is not checked, and the body is read and parsed whatever it is.
            var result = await sending;
            string resultContent = await result.Content.ReadAsStringAsync();
            // Json.NET returns null for an empty body and throws on malformed JSON.
            return JsonConvert.DeserializeObject<Response>(resultContent);
        }


        /// <summary>
        /// Holds the same header logic as BaseClient; here it is only called from SendEmail while
        /// headersLock is held.
        /// </summary>
        protected virtual void BuildHttpClient(Guid applicationId)
        {
            var emailSettings = GetEmailSettings(applicationId);

            Client.DefaultRequestHeaders.Remove("X-ApplicationId");
            Client.DefaultRequestHeaders.Add("X-ApplicationId", applicationId.ToString());
            Client.DefaultRequestHeaders.Remove("X-PublicKey");
            if (!string.IsNullOrEmpty(emailSettings.APIKey))
            {
                Client.DefaultRequestHeaders.Remove("Authorization");
                Client.DefaultRequestHeaders.Add("Authorization", emailSettings.APIKey);
            }
            else if (!string.IsNullOrEmpty(emailSettings.BasicAuthKey))
            {
                Client.DefaultRequestHeaders.Remove("Authorization");
                Client.DefaultRequestHeaders.Add("Authorization", emailSettings.BasicAuthKey);
            }
            else
            {
                Client.DefaultRequestHeaders.Add("X-PublicKey", emailSettings.PublicKey);
                Client.DefaultRequestHeaders.Remove("Authorization");
                Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + emailSettings.PublicKey);
            }
        }

        protected virtual string BuildUrl(Guid applicationId, string url)
        {
            var emailSetting = GetEmailSettings(applicationId);
            return emailSetting.ServiceBaseUrl + url;
        }

        /// <summary>
        /// Falls back to the registered defaults when configuration has no section for the
        /// application id.
        /// </summary>
        protected virtual EmailServiceClientSettings GetEmailSettings(Guid applicationId)
        {
            var setting = _configuration.GetSetting<EmailServiceClientSettings>(applicationId.ToString());

            if (setting is null)
                return _settings;

            return setting;
        }
    }
}
