/*
 * Tests drive the SSC service class directly in one process: onDebug starts it, Stop ends it,
 * OnTimer is called by hand, the installer types are built by reflection, and the status page on
 * port 8080 is queried over HTTP. All tests share one event log, "Ralnetra.org - SSC Logs", kept
 * in a folder chosen once per run. Each test counts the entries before acting and then looks only
 * at the entries after that count. Every test that starts the listener stops it in a finally
 * block, so port 8080 is free for the next test.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using Service_Status_Checker;
using Xunit;

public class SSCTests
{
    /// <summary>
    /// A static constructor runs once, before the first test, so every Log call in the class reads
    /// the same folder.
    /// </summary>
    static SSCTests()
    {
        // Mono's file event log, in a fresh folder on each run.
        var folder = Path.Combine(Path.GetTempPath(), "ssc-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
    }

    /// <summary>
    /// Each entry becomes "EntryType: Message", for example "Information: Ralnetra.org - SSC
    /// started.", which is the form the assertions compare against.
    /// </summary>
    static string[] Log() =>
        new EventLog("Ralnetra.org - SSC Logs").Entries.Cast<EventLogEntry>().Select(e => $"{e.EntryType}: {e.Message}").ToArray();

    static bool Eventually(Func<bool> condition)
    {
        // Up to 100 tries with 100 ms between them, so about ten seconds pass before the method
        // returns false.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            try { if (condition()) return true; }
            catch (NullReferenceException) { } // Mono reads an entry that is still being written as null
        }
        return false;
    }

    static bool Accepts8080()
    {
        // A connection is counted only if the TCP connect succeeds; the using block closes it at
        // once.
        try { using (new TcpClient("127.0.0.1", 8080)) return true; }
        catch (SocketException) { return false; }
    }

    [Fact]
    public void StartLogsAndListensOn8080()
    {
        var ssc = new SSC();
        int before = Log().Length;
        ssc.onDebug();
        try
        {
            // The listener may start after onDebug returns, so the test polls for its message.
            Assert.True(Eventually(() => Log().Skip(before).Contains("Information: Ralnetra.org - Listener started successfully.")));
            Assert.Contains("Information: Ralnetra.org - SSC started.", Log().Skip(before));
            Assert.True(Accepts8080());
        }
        finally { ssc.Stop(); }
    }

    [Fact]
    public void StopLogsAndClosesThePortBeforeReturning()
    {
        var ssc = new SSC();
        ssc.onDebug();
        // The test waits for the port before taking the count, so start messages fall before it
        // and only Stop's messages are compared.
        Assert.True(Eventually(Accepts8080));
        int before = Log().Length;
        ssc.Stop();
        // The two entries must be exactly these, in this order. The port check is not polled, so
        // Stop must have closed the port by the time it returns.
        Assert.Equal(new[] { "Information: Ralnetra.org - Listener stopped successfully.", "Information: Ralnetra.org - SSC stopped." }, Log().Skip(before));
        Assert.False(Accepts8080());
    }

    [Fact]
    public void TimerLogsMonitoring()
    {
        var ssc = new SSC();
        int before = Log().Length;
        // The timer handler is called with null sender and arguments, so no timer has to fire.
        ssc.OnTimer(null, null);
        Assert.Contains("Information: Monitoring the service and triggering Garbage Collector.", Log().Skip(before));
    }

    [Fact]
    public void InstallersRegisterTheServiceSSCRunsAsLocalSystem()
    {
        // Every type marked [RunInstaller(true)] is created and its child installers are
        // collected. Single then requires exactly one ServiceInstaller and one
        // ServiceProcessInstaller across all of them.
        var installers = typeof(SSC).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
            .SelectMany(t => ((Installer)Activator.CreateInstance(t)).Installers.Cast<Installer>()).ToList();
        Assert.Equal(new SSC().ServiceName, installers.OfType<ServiceInstaller>().Single().ServiceName);
        Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
    }

    [Fact]
    public void StatusPageAnswersTheSpoolerStatusAndLogsEachChange()
    {
        var services = Path.Combine(Path.GetTempPath(), "ssc-services-" + Guid.NewGuid());
        var spooler = Path.Combine(Directory.CreateDirectory(services).FullName, "Spooler");
        // ServiceController.Refresh reads the status of the service "Spooler" from the file of
        // that name in this folder.
        Environment.SetEnvironmentVariable("SSC_SERVICES", services);
        var ssc = new SSC();
        int before = Log().Length;
        ssc.onDebug();
        try
        {
            Assert.True(Eventually(Accepts8080));
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                // Each request reads the file again, so rewriting it changes the next response.
                File.WriteAllText(spooler, "Running");
                var response = client.GetAsync("http://127.0.0.1:8080/").Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Equal("Running", response.Content.ReadAsStringAsync().Result);

                File.WriteAllText(spooler, "Stopped");
                Assert.Equal("Stopped", client.GetStringAsync("http://127.0.0.1:8080/").Result);

                File.Delete(spooler);
                // With the file gone, Refresh throws. .Result wraps the failure in an
                // AggregateException, which is why ThrowsAny is used. The thrown message then
                // appears in the error entry that the test waits for.
                Assert.ThrowsAny<Exception>(() => client.GetStringAsync("http://127.0.0.1:8080/").Result);
            }
            Assert.True(Eventually(() => Log().Skip(before).Contains("Error: Error processing request: Service Spooler was not found on computer '.'.")));
            Assert.Contains("Warning: Spooler status changed to: Running", Log().Skip(before));
            Assert.Contains("Warning: Spooler status changed to: Stopped", Log().Skip(before));
        }
        finally { ssc.Stop(); }
    }
}
