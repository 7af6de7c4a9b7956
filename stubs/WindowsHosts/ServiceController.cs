// Stand-in for Windows service control (System.ServiceProcess) on the farm's servers, not Windows itself:
// only the members altarel calls. The service <name> on server <server> is the file SPFARM/<server>/<name>,
// holding its status word, Running or Stopped.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string name;
        private readonly string machineName;

        public ServiceController(string name, string machineName)
        {
            this.name = name;
            this.machineName = machineName;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string status = File.ReadAllText(StatusFile()).Trim();
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), status);
            }
        }

        /// <summary>
        /// Writes Stopped at once, never StopPending, and does not check the current status. The
        /// real Stop throws InvalidOperationException on a service that is already stopped.
        /// </summary>
        public void Stop()
        {
            File.WriteAllText(StatusFile(), ServiceControllerStatus.Stopped.ToString());
        }

        public void Start()
        {
            File.WriteAllText(StatusFile(), ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        private string StatusFile()
        {
            string file = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("SPFARM"), machineName), name);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '{1}'.", name, machineName));
            }
            return file;
        }
    }
}
