/*
 * A settings type with no members beyond those of BaseServiceSettings.
 */
using GALREVAN.Framework.ServiceClient.Configs;

namespace GALREVAN.EmailService.Client.Configs
{
    public class EmailServiceClientSettings : BaseServiceSettings
    {
    }
}
