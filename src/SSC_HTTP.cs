/*
 * HTTP front end that answers every request with the current state of the Windows Spooler service
 * as bare status text such as Running, sent with an HTML content type. Start opens the listener
 * and launches a loop that accepts one request at a time. Stop closes the listener, and the loop
 * checks for that between requests. Each status read is compared with the last one seen, and a
 * change is logged as a warning through the event log and ID counter inherited from SSC.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Service_Status_Checker
{
    class SSC_HTTP : SSC
    {
        private readonly HttpListener _listener;
        private readonly object _lock = new object();
        private ServiceControllerStatus _currentStatus;
        private readonly object _statusLock = new object();
        public SSC_HTTP(int port)
        {
            _listener = new HttpListener();
            // The strong (+) and weak (*) wildcard prefixes both bind the port for any host name
            // in the request.
            _listener.Prefixes.Add($"http://+:{port}/");
            _listener.Prefixes.Add($"http://*:{port}/");
        }
        public void Start()
        {
            try
            {
                _listener.Start();
                // This call is not awaited. It runs until its first await on GetContextAsync and
                // then returns, so Start does not block while the loop keeps serving.
                ProcessRequestsAsync();
                _ssc_events.WriteEntry("Ralnetra.org - Listener started successfully.");
            }
            catch (Exception ex)
            {
                _ssc_events.WriteEntry("Error starting HTTP listener: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, _ssc_eventsID++);
            }
        }
        public void Stop()
        {
            try
            {
                _listener.Stop();
                _ssc_events.WriteEntry("Ralnetra.org - Listener stopped successfully.");
            }
            catch (Exception ex)
            {
                _ssc_events.WriteEntry("Error stopping HTTP listener: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, _ssc_eventsID++);
            }
        }
        private async Task ProcessRequestsAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // Each reply is awaited before the next GetContextAsync call, so requests are
                // served one after another.
                await GetContextCallbackAsync(context);
            }
        }
        private async Task GetContextCallbackAsync(HttpListenerContext context)
        {
            try
            {
                var response = context.Response;
                var html = await GetSpoolerServiceStatusAsync();
                response.ContentType = "text/html";
                response.StatusCode = 200;
                // Disposing the writer closes the output stream, which completes the response sent
                // to the client.
                using (var writer = new StreamWriter(response.OutputStream))
                {
                    await writer.WriteAsync(html);
                }
            }
            catch (Exception ex)
            {
                _ssc_events.WriteEntry("Error processing request: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, _ssc_eventsID++);
            }
        }
        private async Task<string> GetSpoolerServiceStatusAsync()
        {
            return await Task.Run(() =>
            {
                using (ServiceController sc = new ServiceController("Spooler"))
                {
                    sc.Refresh();
                    // _currentStatus starts at the enum default 0, which is no valid controller
                    // status (Stopped is 1). The first read therefore always counts as a change
                    // and is logged. The lock keeps the compare and the update together when reads
                    // overlap.
                    lock (_statusLock)
                    {
                        if (sc.Status != _currentStatus)
                        {
                            _currentStatus = sc.Status;
                            _ssc_events.WriteEntry($"Spooler status changed to: {_currentStatus}", System.Diagnostics.EventLogEntryType.Warning, _ssc_eventsID++);
                        }
                    }

                    // ToString gives the enum name, so status 4 is returned as Running.
                    return _currentStatus.ToString();
                }
            });
        }
    }
}
