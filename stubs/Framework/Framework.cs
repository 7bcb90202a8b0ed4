// Stand-in for the maker's framework package, which can't be had here: only the types and
// members that the client calls.
using GALREVAN.Framework.ServiceClient.Configs;
using Microsoft.Extensions.Configuration;
using System.Net.Http;

namespace GALREVAN.Framework.ServiceClient.Configs
{
    public class BaseServiceSettings
    {
        public string ServiceBaseUrl { get; set; }
        public string APIKey { get; set; }
        public string BasicAuthKey { get; set; }
        public string PublicKey { get; set; }
    }
}

namespace GALREVAN.Framework.ServiceClient
{
    public class BaseServiceClient
    {
        protected HttpClient Client { get; } = new HttpClient();

        public BaseServiceClient(BaseServiceSettings settings)
        {
        }
    }
}

namespace GALREVAN.Framework.Configuration
{
    public static class ConfigurationExtensions
    {
        /// <summary>Binds the section named key to T; null when there is no such section.</summary>
        public static T GetSetting<T>(this IConfiguration configuration, string key)
        {
            return configuration.GetSection(key).Get<T>();
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class Response
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
