/*
 * Sets up the shared HTTP client's headers and the request URLs for calls to the email service,
 * using per-application settings from configuration. GetEmailSettings looks up a section keyed by
 * the application id and falls back to the settings given to the constructor. BuildHttpClient and
 * BuildUrl both use that lookup. BuildHttpClient changes the default headers of Client, so they
 * apply to every later request until it runs again.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.EmailService.Client.Configs;
using GALREVAN.Framework.Configuration;
using GALREVAN.Framework.ServiceClient;
using System;
using System.Collections.Generic;

namespace GALREVAN.EmailService.Client
{
    public class BaseClient : BaseServiceClient
    {
        protected readonly IConfiguration _configuration;
        protected readonly EmailServiceClientSettings _settings;

        public BaseClient(IConfiguration configuration, EmailServiceClientSettings settings) : base(settings)
        {
            _configuration = configuration;
            _settings = settings;
        }

        /// <summary>
        /// Each header is removed before it is added, because DefaultRequestHeaders.Add appends to
        /// an existing value instead of replacing it.
        /// </summary>
        protected virtual void BuildHttpClient(Guid applicationId)
        {
            var emailSettings = GetEmailSettings(applicationId);

            Client.DefaultRequestHeaders.Remove("X-ApplicationId");
            Client.DefaultRequestHeaders.Add("X-ApplicationId", applicationId.ToString());
            Client.DefaultRequestHeaders.Remove("X-PublicKey");
            // APIKey wins, then BasicAuthKey, each sent as the raw Authorization value; with
            // neither, PublicKey goes out both as X-PublicKey and as a Bearer token.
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

        /// <summary>
        /// Plain concatenation with no slash handling: a base ending in "/" plus "/v1/emails/send"
        /// gives a double slash.
        /// </summary>
        protected virtual string BuildUrl(Guid applicationId, string url)
        {
            var emailSetting = GetEmailSettings(applicationId);
            return emailSetting.ServiceBaseUrl + url;
        }

        /// <summary>
        /// When no section exists for the id, the constructor's settings object itself is returned.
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
