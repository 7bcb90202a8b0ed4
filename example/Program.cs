// The caller: registers the client from appsettings.json and sends one email through it.
// Arguments: <applicationId> <to> <subject> <body>
using GALREVAN.EmailService.Client;
using GALREVAN.EmailService.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;

var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
var client = new ServiceCollection()
    .AddSingleton<IConfiguration>(configuration)
    .RegisterEmailServiceClient(configuration)
    .BuildServiceProvider()
    .GetRequiredService<IEmailServiceClient>();

var response = await client.SendEmail(Guid.Parse(args[0]), new EmailRequestModel { To = args[1], Subject = args[2], Body = args[3] });
Console.WriteLine($"{response.Code} {response.Message}");
