/*
 * The contract for sending an email for an application and receiving the service's response.
 */
using GALREVAN.EmailService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using System;
using System.Threading.Tasks;

namespace GALREVAN.EmailService.Client
{
    public interface IEmailServiceClient
    {
        Task<Response> SendEmail(Guid applicationId, EmailRequestModel model);
    }
}
