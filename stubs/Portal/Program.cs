// Stand-in for the portal's servers (ASP.NET Core from the SDK's shared framework), run by
// stubs/network.sh on port 443 for secure.portal.example (SOAP login, pages, documents, sign-out),
// secure.housingportal.example (the redirect to the portal, push registration handlers),
// www.portal.example (public documents) and logger.example (log entries). Users are those of users.txt; GET logger.example/standin/state shows
// what the portal kept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

// Runs an ASP.NET Core app that answers several host names and keeps all its state in memory. The
// SOAP login records every username it is sent. When the password matches that user's line in
// users.txt, it stores a new random id as the user's session and sets it as the FedAuth cookie,
// and UserOf maps the cookie back to the user. GET requests to the portal host that have no
// session and lie outside /_layouts/15/ are redirected to the sign-in page. Push registrations are
// created per user, filled in by registrationId and pmcID, and removed by deviceId and pmcId. Log
// posts are kept as raw text, and the state endpoint returns copies of all three lists.
const string Portal = "secure.portal.example", Housing = "secure.housingportal.example", LogServer = "logger.example";
XNamespace soap = "http://schemas.microsoft.com/sharepoint/soap/";
var users = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "users.txt")).Select(l => l.Split(':', 2)).ToDictionary(u => u[0], u => u[1]);
var sessions = new ConcurrentDictionary<string, string>();
var logins = new List<string>();
var registrations = new List<Dictionary<string, string>>();
var logs = new List<string>();

var app = WebApplication.CreateBuilder(args).Build();

string UserOf(HttpRequest request) =>
    request.Cookies.TryGetValue("FedAuth", out var cookie) && sessions.TryGetValue(cookie, out var user) ? user : null;

IResult Page(string title, string body) =>
    Results.Content($"<html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html");

async Task<Dictionary<string, string>> Body(HttpRequest request, params string[] names)
{
    using var json = await JsonDocument.ParseAsync(request.Body);
    return names.ToDictionary(n => n, n => json.RootElement.GetProperty(n).GetString());
}

// Pages and documents need a valid FedAuth cookie, else they redirect to the sign-in page.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value;
    if (context.Request.Host.Host == Portal && context.Request.Method == "GET" && !path.StartsWith("/_layouts/15/") && UserOf(context.Request) == null)
        context.Response.Redirect("/_layouts/15/Login.aspx?ReturnUrl=" + WebUtility.UrlEncode(path));
    else
        await next();
});

app.MapPost("/_vti_bin/authentication.asmx", async (HttpContext context) =>
{
    var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, default);
    var login = (string)envelope.Descendants(soap + "username").Single();
    var password = (string)envelope.Descendants(soap + "password").Single();
    lock (logins) logins.Add(login);
    var error = "PasswordNotMatch";
    if (users.TryGetValue(login, out var known) && known == password)
    {
        var fedAuth = Guid.NewGuid().ToString("N");
        sessions[fedAuth] = login;
        context.Response.Cookies.Append("FedAuth", fedAuth, new CookieOptions { Path = "/", Secure = true, HttpOnly = true });
        error = "NoError";
    }
    return Results.Content("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
        + $"<LoginResponse xmlns=\"{soap.NamespaceName}\"><LoginResult><CookieName>FedAuth</CookieName><ErrorCode>{error}</ErrorCode></LoginResult></LoginResponse>"
        + "</soap:Body></soap:Envelope>", "text/xml");
}).RequireHost(Portal);

app.MapGet("/", (HttpRequest request) => Page("Housing portal", $"<p>Welcome, {UserOf(request)}</p>"
    + "<a href=\"/news.aspx\">News</a> <a href=\"/Documents/House%20rules.pdf\">House rules</a> <a href=\"/Documents/Lease.docx\">Lease</a> "
    + "<a href=\"/upload.aspx\">Send an attachment</a> <a href=\"/_layouts/15/authn_signout.aspx\">Sign out</a> "
    + "<a href=\"https://www.portal.example/Documents/Sauna%20times.pdf\">Sauna times</a> <a href=\"/Archive/Minutes%202019.pdf\">Old minutes</a>")).RequireHost(Portal);
app.MapGet("/news.aspx", () => Page("News", "<p>The sauna is open again.</p><a href=\"/\">Home</a> <a href=\"mailto:service@portal.example\">Write to us</a>")).RequireHost(Portal);
app.MapGet("/upload.aspx", () => Page("Send an attachment", "<form method=\"post\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"attachment\"></form>")).RequireHost(Portal);
app.MapGet("/Documents/{name}", (string name, HttpRequest request) =>
    Results.Bytes(System.Text.Encoding.UTF8.GetBytes($"{name} for {UserOf(request) ?? "everyone"}"),
        name.EndsWith(".pdf") ? "application/pdf" : "application/vnd.openxmlformats-officedocument.wordprocessingml.document")).RequireHost(Portal, "www.portal.example");
app.MapGet("/_layouts/15/Login.aspx", () => Page("Sign in", "<p>Sign in with the app.</p>")).RequireHost(Portal);
app.MapGet("/_layouts/15/authn_signout.aspx", (HttpContext context) =>
{
    context.Response.Cookies.Delete("FedAuth", new CookieOptions { Path = "/", Secure = true });
    return Page("Signed out", "");
}).RequireHost(Portal);

app.MapGet("/login/Redirect.aspx", () => Results.Redirect("https://" + Portal + "/")).RequireHost(Housing);

var push = app.MapGroup("/_layouts/15/HousingPortal/PushNotifications").RequireHost(Housing);
push.AddEndpointFilter(async (context, next) => UserOf(context.HttpContext.Request) == null ? Results.Unauthorized() : await next(context));
push.MapPost("/CreateRegistrationId.ashx", async (HttpRequest request) =>
{
    var body = await Body(request, "pmcId");
    var registration = new Dictionary<string, string> { ["registrationId"] = Guid.NewGuid().ToString(), ["pmcId"] = body["pmcId"], ["user"] = UserOf(request) };
    lock (registrations) registrations.Add(registration);
    return Results.Json(new { registrationId = registration["registrationId"] });
});
push.MapPost("/RegisterForPushNotifications.ashx", async (HttpRequest request) =>
{
    var body = await Body(request, "platform", "handle", "registrationId", "pmcID", "deviceId");
    lock (registrations)
    {
        var registration = registrations.SingleOrDefault(r => r["registrationId"] == body["registrationId"] && r["pmcId"] == body["pmcID"]);
        if (registration == null)
            return Results.NotFound();
        foreach (var name in new[] { "platform", "handle", "deviceId" })
            registration[name] = body[name];
    }
    return Results.Ok();
});
push.MapPost("/DeleteRegistrationId.ashx", async (HttpRequest request) =>
{
    var body = await Body(request, "deviceId", "pmcId");
    lock (registrations) registrations.RemoveAll(r => r.GetValueOrDefault("deviceId") == body["deviceId"] && r["pmcId"] == body["pmcId"]);
    return Results.Ok();
});

app.MapPost("/api/webapi/postlog", async (HttpRequest request) =>
{
    var entry = await new StreamReader(request.Body).ReadToEndAsync();
    lock (logs) logs.Add(entry);
    return Results.Ok();
}).RequireHost(LogServer);

app.MapGet("/standin/state", () =>
{
    lock (logins) lock (registrations) lock (logs)
        return Results.Json(new { logins = logins.ToList(), registrations = registrations.Select(r => new Dictionary<string, string>(r)).ToList(), logs = logs.ToList() });
}).RequireHost(LogServer);

app.Run();
