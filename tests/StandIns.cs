/*
 * Test helpers for the browser forms. AuthStandIn starts the AuthServer DLL with dotnet on a free
 * loopback port, collects its console output, and blocks until it reports "Now listening". Tests
 * then call its endpoints over HTTP and confirm accounts through the link it prints. Pump drives
 * the WinForms message loop while polling for a condition, reaches private fields and handlers by
 * reflection, finds controls by text, and closes message boxes that an action shows.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ShadowBrowser;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShadowBrowser.Tests;

/// <summary>The auth stand-in (stubs/AuthServer) on a free port of 127.0.0.1, for one test class or test.</summary>
public sealed class AuthStandIn : IDisposable
{
    public const string AnonKey = "local-stand-in-anon-key";

    private readonly Process _process;
    /// <summary>
    /// Filled from the process's output-reading thread and read from the test thread, so every
    /// access takes a lock on it.
    /// </summary>
    private readonly List<string> _output = new();

    public AuthStandIn() : this(false)
    {
    }

    internal AuthStandIn(bool confirmEmail)
    {
        Url = FreeUrl();
        string dll = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../stubs/AuthServer/bin/Debug/net10.0/AuthServer.dll"));
        // When confirmEmail is true, the server gets the --confirm-email flag; the public
        // constructor passes false.
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}" + (confirmEmail ? " --confirm-email" : ""))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        })!;
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data != null)
                lock (_output) _output.Add(e.Data);
        };
        _process.BeginOutputReadLine();
        // No form exists yet, so events are not pumped; if the line does not appear within 30
        // seconds, the assertion fails.
        Pump.Until(() => Output.Any(line => line.Contains("Now listening")), pumpEvents: false);
    }

    public string Url { get; }

    /// <summary>An address on this machine that nothing listens on.</summary>
    public static string FreeUrl()
    {
        // Port 0 lets the OS choose an unused port, which is read back and then released for the
        // server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    public string[] Output
    {
        // Returns a copy, so callers can enumerate it while new lines arrive.
        get { lock (_output) return _output.ToArray(); }
    }

    /// <summary>Calls the stand-in directly, as another client of the auth server would.</summary>
    public JsonNode Send(HttpMethod method, string path, object body, string? accessToken = null)
    {
        using var request = new HttpRequestMessage(method, $"{Url}/auth/v1/{path}")
        {
            Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
        };
        // Every request carries AnonKey as the apikey header.
        request.Headers.Add("apikey", AnonKey);
        if (accessToken != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        // Task.Run starts the call on the thread pool, so blocking on Result does not wait on the
        // caller's synchronization context.
        using var response = Task.Run(() => new HttpClient().SendAsync(request)).Result;
        // A non-success status throws HttpRequestException; the body must parse as JSON.
        return JsonNode.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result)!;
    }

    public void Register(string email, string password) => Send(HttpMethod.Post, "signup", new { email, password });

    public JsonNode SignIn(string email, string password) =>
        Send(HttpMethod.Post, "token?grant_type=password", new { email, password });

    /// <summary>Follows the confirmation link that the stand-in printed for this email.</summary>
    public void Confirm(string email)
    {
        // Single throws unless exactly one output line contains the email; the link is the text
        // after its first "GET ".
        string link = Output.Single(line => line.Contains(email)).Split(["GET "], StringSplitOptions.None)[1];
        Task.Run(() => new HttpClient().GetStringAsync(link)).Wait();
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

public static class Pump
{
    /// <summary>Runs the form's events until the condition holds; fails after 30 seconds.</summary>
    public static void Until(Func<bool> done, bool pumpEvents = true)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        // Polls every 10 ms until the condition holds or the 30-second deadline passes.
        while (!done() && DateTime.UtcNow < until)
        {
            if (pumpEvents) Application.DoEvents();
            Thread.Sleep(10);
        }
        // Checks the condition once more, so it still passes if it became true at the deadline.
        Assert.True(done(), "timed out");
    }

    /// <summary>
    /// Searches only fields declared on the runtime type; a missing name throws
    /// NullReferenceException.
    /// </summary>
    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    /// <summary>Calls a form's protected handler, as its window would on that input.</summary>
    public static object? Raise(Control control, string method, params object[] args) =>
        control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, args);

    /// <summary>
    /// Depth-first: each child is tested before its descendants, and the first match in Controls
    /// order is returned, or null.
    /// </summary>
    public static T Find<T>(Control parent, string text) where T : Control =>
        parent.Controls.Cast<Control>()
            .Select(child => child is T match && match.Text == text ? match : Find<T>(child, text))
            .FirstOrDefault(found => found != null)!;

    /// <summary>Runs the action and closes the message box that it shows; returns that box's caption.</summary>
    public static string? CloseMessageBox(Action action)
    {
        string? caption = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        // A WinForms timer ticks on the UI thread, and a modal box runs its own message loop, so
        // ticks still fire while action blocks.
        timer.Tick += (_, _) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
            {
                caption = box.Text;
                box.Close();
            }
        };
        timer.Start();
        action();
        // The caption of the last box closed, or null if none appeared.
        return caption;
    }
}
