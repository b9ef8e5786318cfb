/*
 * Entry point that hands one SSC instance to the service control manager, which then drives its
 * start and stop callbacks.
 */
using System.ServiceProcess;

namespace Service_Status_Checker
{
    static class Program
    {
        static void Main()
        {
            var servicesToRun = new ServiceBase[]
            {
                new SSC()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}
