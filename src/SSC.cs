/*
 * Windows service host that reports its own start and stop states to the service control manager
 * through a native call, logs to a custom event log, and runs an HTTP listener on port 8080.
 * OnStart reports start-pending, starts a two-minute timer that logs and forces garbage
 * collection, then starts the listener on a pool thread before reporting running. OnStop reports
 * stop-pending, waits for the listener to stop, then reports stopped. The event ID counter is
 * shared with the HTTP subclass and grows with each error or timer entry.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Runtime.InteropServices;

//Service Status Checker

public enum ServiceState
{
    /// <summary>
    /// The values match the Win32 service state codes, so the enum can be marshalled straight into
    /// the native status structure.
    /// </summary>
    SERVICE_STOPPED = 0x00000001,
    SERVICE_START_PENDING = 0x00000002,
    SERVICE_STOP_PENDING = 0x00000003,
    SERVICE_RUNNING = 0x00000004,
    SERVICE_CONTINUE_PENDING = 0x00000005,
    SERVICE_PAUSE_PENDING = 0x00000006,
    SERVICE_PAUSED = 0x00000007,
}
/// <summary>
/// Sequential layout keeps the field order identical to the native SERVICE_STATUS structure that
/// SetServiceStatus reads.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ServiceStatus
{
    public int dwServiceType;
    public ServiceState dwCurrentState;
    public int dwControlsAccepted;
    public int dwWin32ExitCode;
    public int dwServiceSpecificExitCode;
    public int dwCheckPoint;
    public int dwWaitHint;
};

namespace Service_Status_Checker
{
    public class SSC : ServiceBase
    {
        /// <summary>
        /// Starts at 1 and is incremented after each use as an event ID, so error and timer entries
        /// get rising IDs such as 1, 2, 3.
        /// </summary>
        internal int _ssc_eventsID = 1;
        internal System.Diagnostics.EventLog _ssc_events = new System.Diagnostics.EventLog();
        private SSC_HTTP _httpServer;
        public SSC()
        {
            InitializeComponent();
            // The source and its log are created only when missing, and later constructions reuse
            // them. This also runs when an SSC_HTTP is built, since that class derives from this
            // one.
            if (!System.Diagnostics.EventLog.SourceExists("Ralnetra.org - SSC"))
            {
                System.Diagnostics.EventLog.CreateEventSource(
                        "Ralnetra.org - SSC", "Ralnetra.org - SSC Logs");
            }

            _ssc_events.Source = "Ralnetra.org - SSC";
            _ssc_events.Log = "Ralnetra.org - SSC Logs";
        }
        /// <summary>
        /// Lets the service logic run outside the service control manager, passing null arguments
        /// to OnStart.
        /// </summary>
        public void onDebug()
        {
            OnStart(null);
        }
        protected override async void OnStart(string[] args) //spin off a thread so the first OnStart command stops blocking and completes.
        {
            try
            {
                ServiceStatus serviceStatus = new ServiceStatus();

                serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
                // A wait hint of 100000 ms (100 s) tells the manager how long to wait before it
                // expects the next status update.
                serviceStatus.dwWaitHint = 100000;
                SetServiceStatus(this.ServiceHandle, ref serviceStatus);

                _ssc_events.WriteEntry("Ralnetra.org - SSC started.");

                System.Timers.Timer timer = new System.Timers.Timer();
                timer.Interval = 120000; //Every 2 Minutes.
                timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimer);
                timer.Start();

                _httpServer = new SSC_HTTP(8080);
                // Start only launches the request loop and then returns, so this await completes
                // once the listener has started or has logged a start error.
                await System.Threading.Tasks.Task.Run(() => { _httpServer.Start(); });

                // The same structure is reused, so the running report still carries the 100000
                // wait hint set above.
                serviceStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
                SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            }
            catch (Exception ex)
            {
                // Failures are logged with the next event ID and are not rethrown.
                _ssc_events.WriteEntry("Service failed to start: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, _ssc_eventsID++);
            }
        }

        protected override void OnStop()
        {
            try
            {
                ServiceStatus serviceStatus = new ServiceStatus();
                serviceStatus.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
                serviceStatus.dwWaitHint = 100000;
                SetServiceStatus(this.ServiceHandle, ref serviceStatus);

                System.Threading.Tasks.Task.Run(() => { _httpServer.Stop(); }).Wait(); //Wrapped in a task so that the program can exit once httpServer has stopped.
                _ssc_events.WriteEntry("Ralnetra.org - SSC stopped.");
                // Stopped is reported only after the Wait above returns, which is after the
                // listener has been closed.
                serviceStatus.dwCurrentState = ServiceState.SERVICE_STOPPED;
                SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            }
            catch (Exception ex)
            {
                _ssc_events.WriteEntry("Service failed to stop: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, _ssc_eventsID++);
            }
        }

        public void OnTimer(object sender, System.Timers.ElapsedEventArgs args)
        {
            _ssc_events.WriteEntry("Monitoring the service and triggering Garbage Collector.", System.Diagnostics.EventLogEntryType.Information, _ssc_eventsID++);
            // Forces a full collection and then blocks until the finalizers it queued have run.
            // This repeats every two minutes while the timer runs.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// With SetLastError set, Marshal.GetLastWin32Error can report the cause after a failed
        /// call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates a separate EventLog component from _ssc_events, which is the one all entries are
        /// written to. The service name set here matches the name the installer registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SSC_Events = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.SSC_Events)).BeginInit();
            this.ServiceName = "SSC";
            ((System.ComponentModel.ISupportInitialize)(this.SSC_Events)).EndInit();
        }
        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog SSC_Events;
    }
}
