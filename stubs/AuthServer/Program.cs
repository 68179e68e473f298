/*
 * Stand-in for Supabase's auth server, for running and testing the program off the real service.
 * It keeps accounts in memory and answers the REST calls that SupabaseAuthService makes, with
 * Supabase's status codes and texts. Start it with --urls http://127.0.0.1:PORT; with
 * --confirm-email, sign-ups wait for email confirmation and the link that would be mailed is
 * printed instead. --anon-key sets the key that callers must send (default: App.config's).
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var anonKey = app.Configuration["anon-key"] ?? "local-stand-in-anon-key";
var confirmEmail = args.Contains("--confirm-email");
var accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
var sessions = new ConcurrentDictionary<string, Account>();

IResult Error(int status, string code, string msg) =>
    Results.Json(new { code = status, error_code = code, msg }, statusCode: status);

JsonObject UserJson(Account a) => new()
{
    ["id"] = a.Id,
    ["aud"] = "authenticated",
    ["role"] = "authenticated",
    ["email"] = a.Email,
    ["email_confirmed_at"] = a.ConfirmedAt?.ToString("O"),
    ["created_at"] = a.CreatedAt.ToString("O"),
    ["user_metadata"] = a.Metadata.DeepClone()
};

IResult Session(Account a)
{
    // The token is a random string looked up in memory, not a signed JWT as Supabase issues.
    // Despite expires_in, it never expires here.
    var token = Guid.NewGuid().ToString("N");
    sessions[token] = a;
    return Results.Json(new JsonObject
    {
        ["access_token"] = token,
        ["token_type"] = "bearer",
        ["expires_in"] = 3600,
        ["refresh_token"] = Guid.NewGuid().ToString("N"),
        ["user"] = UserJson(a)
    });
}

// Every call but the emailed link carries the project's key, as behind Supabase's gateway.
app.Use(async (context, next) =>
{
    if (context.Request.Path != "/auth/v1/verify" && context.Request.Headers["apikey"] != anonKey)
    {
        await Error(401, "no_api_key", "Invalid API key").ExecuteAsync(context);
        return;
    }
    await next();
});

app.MapPost("/auth/v1/token", (string grant_type, Credentials body) =>
{
    if (grant_type != "password")
        return Error(400, "validation_failed", "Unsupported grant type");
    if (!accounts.TryGetValue(body.Email ?? "", out var account) || account.Password != body.Password)
        return Error(400, "invalid_credentials", "Invalid login credentials");
    if (account.ConfirmedAt is null)
        return Error(400, "email_not_confirmed", "Email not confirmed");
    return Session(account);
});

app.MapPost("/auth/v1/signup", (Credentials body, HttpRequest request) =>
{
    // Any non-empty password is accepted, unlike Supabase, which by default refuses one shorter
    // than six characters.
    if (string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrEmpty(body.Password))
        return Error(400, "validation_failed", "Signup requires a valid password");
    var account = new Account(body.Email.Trim(), body.Password);
    if (!accounts.TryAdd(account.Email, account))
        return Error(422, "user_already_exists", "User already registered");
    if (!confirmEmail)
    {
        account.ConfirmedAt = DateTime.UtcNow;
        return Session(account);
    }
    Console.WriteLine($"Confirm {account.Email}: GET {request.Scheme}://{request.Host}/auth/v1/verify?type=signup&token={account.ConfirmToken}");
    return Results.Json(UserJson(account));
});

app.MapGet("/auth/v1/verify", (string token) =>
{
    var account = accounts.Values.FirstOrDefault(a => a.ConfirmToken == token);
    if (account is null)
        return Error(403, "otp_expired", "Email link is invalid or has expired");
    account.ConfirmedAt ??= DateTime.UtcNow;
    // Answers with plain text, where Supabase's verify link redirects to the project's site.
    return Results.Text($"{account.Email} is confirmed; sign in from the program.\n");
});

app.MapPost("/auth/v1/recover", (Credentials body) =>
{
    Console.WriteLine(accounts.ContainsKey(body.Email ?? "")
        ? $"Reset: a password reset link would be emailed to {body.Email}"
        : $"Reset: {body.Email} is not registered; nothing is sent");
    return Results.Json(new JsonObject());
});

app.MapPut("/auth/v1/user", async (HttpRequest request) =>
{
    var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
    if (!sessions.TryGetValue(token, out var account))
        return Error(401, "bad_jwt", "invalid JWT: unable to parse or verify signature");
    var body = await JsonNode.ParseAsync(request.Body);
    if (body?["data"] is JsonObject data)
    {
        foreach (var (key, value) in data)
            account.Metadata[key] = value?.DeepClone();
    }
    return Results.Json(UserJson(account));
});

app.Run();

record Credentials(string? Email, string? Password);

class Account(string email, string password)
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public string Email { get; } = email;
    public string Password { get; } = password;
    public string ConfirmToken { get; } = Guid.NewGuid().ToString("N");
    public DateTime CreatedAt { get; } = DateTime.UtcNow;
    public DateTime? ConfirmedAt { get; set; }
    public JsonObject Metadata { get; } = new();
}
