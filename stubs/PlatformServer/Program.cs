// Stand-in for the game's servers: gapp (launcher data, country) and gauth (login, tokens, account links), told apart
// by the Host header. Each app's launcher data and country come from the data file (--data, default data.json beside
// this file), read at each request; identities, accounts and tokens are made from the requests and live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
string dataPath = builder.Configuration["data"] ?? "data.json";
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
WebApplication app = builder.Build();

Dictionary<string, Identity> owners = new Dictionary<string, Identity>();   // "provider:uuid or access token" -> identity
Dictionary<string, Identity> identities = new Dictionary<string, Identity>();

app.Run(async context =>
{
    HttpRequest request = context.Request;
    Console.WriteLine(request.Method + " " + request.Host + " " + request.Path);

    string[] path = request.Path.Value.Trim('/').Split('/');
    string service = request.Host.Host.StartsWith("gauth") ? "gauth" : request.Host.Host.StartsWith("gapp") ? "gapp" : "";
    IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    object answer = null;

    if (service == "gapp" && path.Length >= 3 && path[0] == "launcher")
    {
        JsonNode appData = JsonNode.Parse(File.ReadAllText(dataPath))[path[1]];
        if (appData == null) answer = Error(-10, "unknown app " + path[1]);
        else if (path.Length == 4 && path[3] == "info")
        {
            JsonNode launcher = appData["launcher"].DeepClone();
            string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            launcher["requestTimestamp"] = now;
            launcher["timestamp"] = now;
            answer = Ok(launcher);
        }
        else if (path.Length == 3 && path[2] == "isocountrycode") answer = Ok(new { isoCode = appData["country"]?.ToString() });
    }
    else if (service == "gauth" && path.Length == 2 && path[0] == "auth")
    {
        lock (identities)
        {
            answer = path[1] switch
            {
                "login" => Login(form),
                "token" => Refresh(form),
                "link" => Link(form, request.Headers["X-Town-Token"].ToString()),
                _ => null,
            };
        }
    }

    if (answer == null) context.Response.StatusCode = StatusCodes.Status404NotFound;
    else await context.Response.WriteAsJsonAsync(answer);
});

app.Run();

object Login(IFormCollection form)
{
    string provider = form["provider"].ToString();
    string account = Account(form);
    if (account == null) return Error(ProviderError(provider), "no uuid or access token for " + provider);

    Identity identity;
    if (owners.TryGetValue(account, out identity) == false)
    {
        identity = new Identity() { id = Guid.NewGuid().ToString() };
        identities[identity.id] = identity;
        owners[account] = identity;
    }
    identity.NewTokens();

    return Ok(new
    {
        identity_id = identity.id,
        access_token = identity.accessToken,
        expires_in = 3600,
        refresh_token = identity.refreshToken,
        provider,
        provider_identifier = account.Substring(provider.Length + 1),
        route_country_code = form["route_country_code"].ToString(),
    });
}

object Refresh(IFormCollection form)
{
    Identity identity;
    identities.TryGetValue(form["identity_id"].ToString(), out identity);
    if (identity == null || identity.refreshToken != form["refresh_token"].ToString()) return Error(-100, "refresh token is not the identity's latest");

    identity.NewTokens();
    return Ok(new { access_token = identity.accessToken, refresh_token = identity.refreshToken });
}

object Link(IFormCollection form, string accessToken)
{
    Identity identity = null;
    foreach (Identity known in identities.Values)
    {
        if (known.accessToken == accessToken) identity = known;
    }
    if (identity == null) return Error(-2, "unknown access token");

    string provider = form["provider"].ToString();
    string account = Account(form);
    if (account == null) return Error(ProviderError(provider), "no uuid or access token for " + provider);

    Identity owner;
    if (owners.TryGetValue(account, out owner) && owner != identity) return Error(-110, "account is linked to another identity");

    owners[account] = identity;
    return Ok(new { identity_id = identity.id, provider, provider_identifier = account.Substring(provider.Length + 1) });
}

// A provider account is its access token for Facebook and Kakao, the device's uuid for the others.
string Account(IFormCollection form)
{
    string provider = form["provider"].ToString();
    string identifier = (provider == "facebook" || provider == "kakao") ? form["access_token"].ToString() : form["uuid"].ToString();
    return string.IsNullOrEmpty(identifier) ? null : provider + ":" + identifier;
}

int ProviderError(string provider)
{
    return provider switch
    {
        "guest" => -4000,
        "facebook" => -1000,
        "googleplus" => -2000,
        "gamecenter" => -3000,
        _ => -10,
    };
}

object Ok(object data)
{
    return new { code = 0, data };
}

object Error(int code, string message)
{
    return new { code, message };
}

class Identity
{
    public string id;
    public string accessToken;
    public string refreshToken;

    public void NewTokens()
    {
        accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    }
}
