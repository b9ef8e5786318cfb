using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using Service_Status_Checker;
using Xunit;

public class SSCTests
{
    static SSCTests()
    {
        // Mono's file event log, in a fresh folder on each run.
        var folder = Path.Combine(Path.GetTempPath(), "ssc-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
    }

    static string[] Log() =>
        new EventLog("Ralnetra.org - SSC Logs").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();

    static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            try { if (condition()) return true; }
            catch (NullReferenceException) { } // Mono reads an entry that is still being written as null
        }
        return false;
    }

    static bool Accepts8080()
    {
        try { using (new TcpClient("127.0.0.1", 8080)) return true; }
        catch (SocketException) { return false; }
    }

    [Fact]
    public void StartLogsAndListensOn8080()
    {
        int before = Log().Length;
        var ssc = new SSC();
        ssc.onDebug();
        try
        {
            Assert.True(Eventually(() => Log().Skip(before).Contains("Ralnetra.org - Listener started successfully.")));
            Assert.Contains("Ralnetra.org - SSC started.", Log().Skip(before));
            Assert.True(Accepts8080());
        }
        finally { ssc.Stop(); }
    }

    [Fact]
    public void StopLogsAndClosesThePortBeforeReturning()
    {
        var ssc = new SSC();
        ssc.onDebug();
        Assert.True(Eventually(Accepts8080));
        int before = Log().Length;
        ssc.Stop();
        Assert.Equal(new[] { "Ralnetra.org - Listener stopped successfully.", "Ralnetra.org - SSC stopped." }, Log().Skip(before));
        Assert.False(Accepts8080());
    }

    [Fact]
    public void TimerLogsMonitoring()
    {
        int before = Log().Length;
        new SSC().OnTimer(null, null);
        Assert.Contains("Monitoring the service and triggering Garbage Collector.", Log().Skip(before));
    }

    [Fact]
    public void InstallersRegisterTheServiceSSCRunsAsLocalSystem()
    {
        var installers = typeof(SSC).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
            .SelectMany(t => ((Installer)Activator.CreateInstance(t)).Installers.Cast<Installer>()).ToList();
        Assert.Equal(new SSC().ServiceName, installers.OfType<ServiceInstaller>().Single().ServiceName);
        Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
    }
}
