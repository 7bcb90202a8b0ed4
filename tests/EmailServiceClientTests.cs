/*
 * Exercises the registered email client against a real local HTTP listener instead of a mocked
 * handler. Listen opens a listener on a free loopback port, and Register builds configuration from
 * flat key pairs and resolves the client through dependency injection. Send starts one SendEmail
 * call, answers that single request with a chosen status and JSON body, and then returns the
 * parsed result with the captured request. The tests check the request's shape, per-application
 * sections overriding the shared section, how the Authorization header is chosen, and that failure
 * replies are still read.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using GALREVAN.EmailService.Client;
using GALREVAN.EmailService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

public class EmailServiceClientTests
{
    /// <summary>
    /// One id for the whole class, which also serves as a configuration section name in some tests.
    /// </summary>
    static readonly Guid App = Guid.NewGuid();

    // The email service's place on 127.0.0.1; Send takes each request and answers it.
    static HttpListener Listen(out string url)
    {
        // Port 0 makes the OS pick a free port, and the probe is stopped so that HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        var listener = new HttpListener();
        // HttpListener prefixes must end with a slash.
        listener.Prefixes.Add(url + "/");
        listener.Start();
        return listener;
    }

    /// <summary>
    /// A key such as "EmailServiceClientSettings:APIKey" binds APIKey inside that section, and a
    /// null value leaves the setting unset.
    /// </summary>
    static IEmailServiceClient Register(params (string Key, string Value)[] settings)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => KeyValuePair.Create(s.Key, s.Value))).Build();
        return new ServiceCollection().AddSingleton<IConfiguration>(configuration)
            .RegisterEmailServiceClient(configuration)
            .BuildServiceProvider().GetRequiredService<IEmailServiceClient>();
    }

    static async Task<(Response Response, HttpListenerRequest Request, string Body)> Send(
        IEmailServiceClient client, HttpListener listener, Guid applicationId,
        int status = 200, string answer = "{\"code\":200,\"message\":\"sent\"}")
    {
        // Not awaited yet, because the call can't finish until the listener below has answered it.
        var sending = client.SendEmail(applicationId, new EmailRequestModel { To = "to@example.org", Subject = "Hi", Body = "Text" });
        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        context.Response.StatusCode = status;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
        // Closing sends the reply, which lets the pending SendEmail task complete.
        context.Response.Close();
        return (await sending, context.Request, body);
    }

    [Fact]
    public async Task SendEmail_PostsCamelCaseEmailWithHeaders_AndReturnsTheResponse()
    {
        using var listener = Listen(out var url);
        var client = Register(("EmailServiceClientSettings:ServiceBaseUrl", url), ("EmailServiceClientSettings:APIKey", "key"));

        var (response, request, body) = await Send(client, listener, App);

        Assert.Equal("POST", request.HttpMethod);
        Assert.Equal("/v1/emails/send", request.RawUrl);
        // Compared as JSON values, so whitespace doesn't matter while the camelCase property names
        // do.
        Assert.Equal(JObject.Parse("{\"to\":\"to@example.org\",\"subject\":\"Hi\",\"body\":\"Text\"}"), JObject.Parse(body), JToken.EqualityComparer);
        Assert.Equal(App.ToString(), request.Headers["X-ApplicationId"]);
        // APIKey is sent as the raw header value, with no scheme prefix.
        Assert.Equal("key", request.Headers["Authorization"]);
        Assert.Equal((200, "sent"), (response.Code, response.Message));
    }

    [Fact]
    public async Task ApplicationSection_OverridesDefaults_AndOtherIdsFallBack()
    {
        using var defaults = Listen(out var defaultUrl);
        using var own = Listen(out var ownUrl);
        var client = Register(
            ("EmailServiceClientSettings:ServiceBaseUrl", defaultUrl), ("EmailServiceClientSettings:APIKey", "default-key"),
            ($"{App}:ServiceBaseUrl", ownUrl), ($"{App}:APIKey", "own-key"));

        // App has its own section, so the request reaches the own listener, while a fresh id has
        // none and falls back to the shared section.
        Assert.Equal("own-key", (await Send(client, own, App)).Request.Headers["Authorization"]);
        Assert.Equal("default-key", (await Send(client, defaults, Guid.NewGuid())).Request.Headers["Authorization"]);
    }

    [Theory]
    [InlineData("api", "Basic b", "pub", "api", null)]
    [InlineData(null, "Basic b", "pub", "Basic b", null)]
    [InlineData(null, null, "pub", "Bearer pub", "pub")]
    public async Task Authorization_FollowsPrecedence_WithOneValuePerHeaderOnRepeatedCalls(
        string apiKey, string basicAuthKey, string publicKey, string authorization, string publicKeyHeader)
    {
        using var listener = Listen(out var url);
        var client = Register(("EmailServiceClientSettings:ServiceBaseUrl", url), ("EmailServiceClientSettings:APIKey", apiKey),
            ("EmailServiceClientSettings:BasicAuthKey", basicAuthKey), ("EmailServiceClientSettings:PublicKey", publicKey));

        // Only the second call is checked, which shows that repeated calls don't stack header
        // values and that each call carries its own application id.
        await Send(client, listener, Guid.NewGuid());
        var applicationId = Guid.NewGuid();
        var request = (await Send(client, listener, applicationId)).Request;

        Assert.Equal(authorization, request.Headers["Authorization"]);
        Assert.Equal(publicKeyHeader, request.Headers["X-PublicKey"]);
        Assert.Equal(applicationId.ToString(), request.Headers["X-ApplicationId"]);
    }

    [Fact]
    public async Task ApplicationSectionsAlone_Register_AndCarryNoOtherApplicationsHeaders()
    {
        using var listener = Listen(out var url);
        var apiKeyApp = Guid.NewGuid();
        // No shared section here: both ids get their own sections, pointing at the same listener.
        var client = Register(($"{App}:ServiceBaseUrl", url), ($"{App}:PublicKey", "pub"),
            ($"{apiKeyApp}:ServiceBaseUrl", url), ($"{apiKeyApp}:APIKey", "key"));

        await Send(client, listener, App);
        var request = (await Send(client, listener, apiKeyApp)).Request;

        Assert.Equal("key", request.Headers["Authorization"]);
        // App's public key must not leak onto another application's request.
        Assert.Null(request.Headers["X-PublicKey"]);
    }

    [Fact]
    public async Task FailureStatus_IsStillReadIntoTheResponse()
    {
        using var listener = Listen(out var url);
        var client = Register(("EmailServiceClientSettings:ServiceBaseUrl", url), ("EmailServiceClientSettings:APIKey", "key"));

        // A 400 status still yields the parsed body rather than an exception.
        var response = (await Send(client, listener, App, 400, "{\"code\":400,\"message\":\"bad recipient\"}")).Response;

        Assert.Equal((400, "bad recipient"), (response.Code, response.Message));
    }
}
