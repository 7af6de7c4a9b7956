// Stand-in for the SharePoint 2010 object model (Microsoft.SharePoint 14.0.0.0), not SharePoint itself:
// only the members altarel calls. The farm is the folder named by the environment variable SPFARM, each
// subfolder one server, taken in name order; every server runs the timer service and the web service.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Microsoft.SharePoint.StsAdmin
{
    public interface ISPStsadmCommand
    {
        string GetHelpMessage(string command);

        int Run(string command, StringDictionary keyValues, out string output);
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPServer
    {
        public string DisplayName { get; internal set; }
    }

    public class SPServiceInstance
    {
        public SPServer Server { get; internal set; }
    }

    public class SPTimerServiceInstance : SPServiceInstance
    {
    }

    public class SPWebServiceInstance : SPServiceInstance
    {
    }

    public class SPService
    {
        public string Name { get; internal set; }

        public List<SPServiceInstance> Instances { get; internal set; }
    }

    public class SPTimerService : SPService
    {
    }

    public class SPWebService : SPService
    {
        public static SPWebService ContentService
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return farm == null ? null : farm.GetService<SPWebService, SPWebServiceInstance>("");
            }
        }
    }

    public class SPFarm
    {
        private readonly string[] servers;

        private SPFarm(string[] servers)
        {
            this.servers = servers;
        }

        public static SPFarm Local
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SPFARM");
                // Local is null in this stub when SPFARM is unset or names no folder. In
                // SharePoint, Local is null when the machine is not joined to a farm.
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return null;
                }

                string[] servers = Directory.GetDirectories(folder);
                for (int i = 0; i < servers.Length; i++)
                {
                    servers[i] = Path.GetFileName(servers[i]);
                }
                Array.Sort(servers, StringComparer.Ordinal);
                return new SPFarm(servers);
            }
        }

        public SPTimerService TimerService
        {
            get
            {
                return GetService<SPTimerService, SPTimerServiceInstance>("SPTimerV4");
            }
        }

        internal TService GetService<TService, TInstance>(string name)
            where TService : SPService, new()
            where TInstance : SPServiceInstance, new()
        {
            // Each call builds a new service object that has an instance on every server folder.
            // In SharePoint, the instances come from the farm's configuration.
            TService service = new TService();
            service.Name = name;
            service.Instances = new List<SPServiceInstance>();
            foreach (string server in servers)
            {
                TInstance instance = new TInstance();
                instance.Server = new SPServer();
                instance.Server.DisplayName = server;
                service.Instances.Add(instance);
            }
            return service;
        }
    }
}
