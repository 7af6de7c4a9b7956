// Stand-in for WMI (System.Management) on the farm's servers, not Windows itself: only the members altarel
// calls. The server named in the path is the folder SPFARM/<server>; Win32_Process.Create appends the
// command line of the process it starts there to SPFARM/<server>/processes.log.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            // \\<server>\root\cimv2:Win32_Process
            Server = path.TrimStart('\\').Split('\\')[0];
        }

        internal string Server { get; private set; }

        internal string ServerFolder
        {
            get
            {
                return Path.Combine(Environment.GetEnvironmentVariable("SPFARM"), Server);
            }
        }
    }

    public class ManagementScope
    {
        private readonly ManagementPath path;

        public ManagementScope(ManagementPath path)
        {
            this.path = path;
        }

        public void Connect()
        {
            if (!Directory.Exists(path.ServerFolder))
            {
                throw new COMException("The RPC server is unavailable.");
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                // A property that was never set throws KeyNotFoundException here. WMI throws
                // ManagementException instead.
                return properties[propertyName];
            }
            set
            {
                properties[propertyName] = value;
            }
        }
    }

    public class ManagementClass
    {
        private readonly ManagementPath path;

        public ManagementClass(ManagementPath path)
        {
            this.path = path;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// The method name and options are ignored, and the result always reports ReturnValue 0.
        /// Real WMI runs the named method and returns that method's own code.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            // Win32_Process.Create
            File.AppendAllText(Path.Combine(path.ServerFolder, "processes.log"), inParameters["CommandLine"] + Environment.NewLine);
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["ReturnValue"] = (uint)0;
            return outParameters;
        }
    }
}
