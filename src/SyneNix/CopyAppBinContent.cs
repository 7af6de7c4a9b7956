/*
 * Starts stsadm's copyappbincontent operation on every server that hosts a web application service
 * instance, launching it remotely through WMI. Run builds the local stsadm.exe path, then calls
 * CreateRemoteProcess once per content-service instance, catching each server's failure so the
 * remaining servers still run. Run returns 0 when no launch threw, and -1 when the farm is
 * unreachable or any server threw. Launch codes from WMI are printed but do not change the result.
 */
using System.Collections.Specialized;
using Microsoft.SharePoint.StsAdmin;
using Microsoft.SharePoint.Administration;
using System;
using System.Management;

namespace PelriRia.SharePoint.Statistics.altarel
{
    public class MLCopyAppBinContent : ISPStsadmCommand
    {
        #region ISPStsadmCommand Members

        public string GetHelpMessage(string command)
        {
            return "";
        }

        public int Run(string command, StringDictionary keyValues, out string output)
        {
            output = "Operation completed successfully";
            int iresult = 0;

            SPFarm farm = SPFarm.Local;
            if (farm == null)
            {
                output = "Can not access to SharePoint object model";
                return -1;
            }

            SPWebService cs = SPWebService.ContentService;
            bool bErrors = false;

            //resolve path for stsadm.exe
            string stsadmPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            // IsBuildV15 returns a constant false, so the 14 hive path is the one built. The path
            // comes from this machine's Common Files folder and is sent unchanged to every server.
            if (MLUtils.IsBuildV15)
            {
                stsadmPath += @"\Microsoft Shared\web server extensions\15\BIN\stsadm.exe";
            }
            else
            {
                //2010
                stsadmPath += @"\Microsoft Shared\web server extensions\14\BIN\stsadm.exe";
            }

            //uses remote process execution via WMI
            string remoteCmd = string.Format("{0} -o copyappbincontent", stsadmPath);

            foreach (SPWebServiceInstance instance in cs.Instances)
            {
                try
                {
                    string server = instance.Server.DisplayName;
                    Console.WriteLine("Executing \"{0}\" on server {1}...", remoteCmd, server);
                    CreateRemoteProcess(server, remoteCmd); 
                }
                catch (Exception ex)
                {
                    // A failure on one server sets the flag and the loop moves on. When keyValues
                    // is null, as when called from Main, only the exception message is printed.
                    bErrors = true;
                    if (keyValues != null && keyValues.ContainsKey("debug"))
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    else
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                finally
                {
                    Console.WriteLine();
                }
            }

            if (bErrors)
            {
                iresult = -1;
                output = "Operation completed with errors";
            }

            return iresult;
        }

        private void CreateRemoteProcess(string computerName, string remoteCommand)
        {
            // Connects to the CIMV2 namespace on the named server and calls Win32_Process.Create,
            // which launches the command and returns without waiting for it to finish. A zero code
            // means the process started, not that the copy succeeded. Connection or access
            // failures reach Run as exceptions.
            ManagementPath path = new ManagementPath(string.Format(@"\\{0}\root\cimv2:Win32_Process", computerName));
            ManagementScope scope = new ManagementScope(path);
            scope.Connect();

            ManagementClass processClass = new ManagementClass(path);

            ManagementBaseObject inParams = processClass.GetMethodParameters("Create");
            inParams["CommandLine"] = remoteCommand;

            ManagementBaseObject outParams = processClass.InvokeMethod("Create", inParams, null);
            object ores = outParams["returnValue"];

            // returnValue is expected as a uint; any other type is reported as an unavailable
            // code.
            if (ores is uint)
            {
                uint iResult = (uint) ores;
                if (iResult == 0)
                {
                    Console.WriteLine("Command started successfully...");
                }
                else
                {
                    Console.WriteLine("Command started with errors (Error code: {0})...", iResult);
                }
            }
            else
            {
                Console.WriteLine("Command started with errors (Error code not available)...");
            }
        }
        #endregion
    }
}
