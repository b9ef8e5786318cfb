// Stand-in for System.ServiceProcess.ServiceController, for running SSC outside Windows, where
// Mono's ServiceController cannot query services and there is no service control manager.
// A service's status is the ServiceControllerStatus name ("Running", "Stopped", "Paused", ...)
// in a text file named after the service, in the folder that SSC_SERVICES names (the working
// folder when it is unset): echo Running > "$SSC_SERVICES/Spooler". No file: not installed.
using System.IO;

namespace System.ServiceProcess
{
    internal class ServiceController : IDisposable
    {
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Status keeps its default until Refresh runs, and Refresh throws for a missing service,
        /// unlike the real class, which queries the service when Status is read.
        /// </summary>
        public ServiceControllerStatus Status { get; private set; }

        public void Refresh()
        {
            var file = Path.Combine(Environment.GetEnvironmentVariable("SSC_SERVICES") ?? "", _name);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException($"Service {_name} was not found on computer '.'.");
            }
            Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(file).Trim());
        }

        public void Dispose()
        {
        }
    }
}
