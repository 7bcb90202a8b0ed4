using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.EmailService.Client.Configs;

namespace GALREVAN.EmailService.Client
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterEmailServiceClient(this IServiceCollection services,IConfiguration configuration)
        {
            // The "EmailServiceClientSettings" section supplies the fallback defaults. A missing
            // section yields empty defaults, so that per-application sections can stand alone.
            var settings = configuration.GetSection("EmailServiceClientSettings").Get<EmailServiceClientSettings>() ?? new EmailServiceClientSettings();

            services.AddSingleton(typeof(EmailServiceClientSettings), settings);
            // As a singleton, one client instance and its header state serve every caller.
            services.AddSingleton<IEmailServiceClient, EmailServiceClient>();
            return services;
        }
    }
}
