// Stand-in for the email service, a server that can't be had here. It sends no mail: it writes each
// email that it accepts to its console and answers with a Response-shaped body (code, message).
var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/v1/emails/send", (HttpRequest request, Email email) =>
{
    string authorization = request.Headers.Authorization;
    if (string.IsNullOrEmpty(authorization))
        return Answer(401, "No Authorization header");
    if (string.IsNullOrEmpty(email.To))
        return Answer(400, "The recipient is empty");
    Console.WriteLine($"Application {request.Headers["X-ApplicationId"]}, Authorization: {authorization}");
    Console.WriteLine($"To: {email.To}\nSubject: {email.Subject}\n{email.Body}\n");
    return Answer(200, $"Email sent to {email.To}");
});

app.Run();

static IResult Answer(int code, string message) => Results.Json(new { code, message }, statusCode: code);

record Email(string To, string Subject, string Body);
