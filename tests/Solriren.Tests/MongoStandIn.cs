using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Solriren.Web;
using Xunit;

namespace Solriren.Tests;

/// <summary>
/// Runs the MongoDB stand-in of stubs/mongodb on a free port for the tests of one collection.
/// </summary>
public sealed class MongoStandIn : IDisposable
{
    private readonly Process process;

    public MongoStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "Solriren.sln")))
        {
            directory = directory.Parent;
        }

        process = Process.Start(new ProcessStartInfo("node", $"server.js {Port}")
        {
            WorkingDirectory = Path.Combine(directory.FullName, "stubs", "mongodb"),
            RedirectStandardOutput = true,
        });
        process.StandardOutput.ReadLine();
    }

    public int Port { get; }

    /// <summary>
    /// Builds the program against the stand-in, in a database of its own, with the given
    /// settings; it serves on a free port.
    /// </summary>
    public WebApplication CreateProgram(params string[] settings) =>
        Program.CreateApp(new[]
        {
            $"--MongoDbOptions:ConnectionString=mongodb://127.0.0.1:{Port}",
            $"--MongoDbOptions:Database=test{Guid.NewGuid():N}",
            $"--GatewayServiceSettings:LocalEndPoint=127.0.0.1:{HubSocket.FreePort()}",
            "--Urls=http://127.0.0.1:0",
        }.Concat(settings).ToArray());

    public void Dispose()
    {
        process.Kill();
        process.Dispose();
    }
}

[CollectionDefinition("database")]
public class DatabaseCollection : ICollectionFixture<MongoStandIn>
{
}
