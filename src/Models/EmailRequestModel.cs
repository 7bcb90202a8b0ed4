/*
 * Holds the recipient, subject and body of one email to send.
 */
namespace GALREVAN.EmailService.Models
{
    public class EmailRequestModel
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
