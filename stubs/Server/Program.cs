// Stand-in for the resource and sign-in server: run it, then point http_proxy at it.
// Usage: Server [--urls http://127.0.0.1:8080] [--data DIR]

string urls = "http://127.0.0.1:8080";
string data = Path.Combine(AppContext.BaseDirectory, "data");
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--urls") urls = args[++i];
    else if (args[i] == "--data") data = args[++i];
}

var app = ResourceServer.Start(urls, data);
Console.WriteLine("Server listening on " + string.Join(", ", app.Urls) + ", data " + Path.GetFullPath(data));
app.WaitForShutdown();
