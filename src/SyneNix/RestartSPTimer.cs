/*
 * Restarts the SharePoint timer service on each farm server that hosts a timer service instance,
 * using ServiceController against the remote machine. The service is addressed by the farm timer
 * service's Name, while TimerServiceName only supplies the label in console messages. Each server
 * is handled in its own try block, so one failure is logged and the rest continue. Any exception
 * makes Run return -1.
 */
using System.Collections.Specialized;
using Microsoft.SharePoint.StsAdmin;
using Microsoft.SharePoint.Administration;
using System;
using System.ServiceProcess;
using System.Threading;

namespace PelriRia.SharePoint.Statistics.stsadm
{
    public class MLRestartSPTimer : ISPStsadmCommand
    {
        #region ISPStsadmCommand Members

        string TimerServiceName
        {
            get
            {
                string TIMER_NAME = "SharePoint Timer Service";
                if (typeof(SPFarm).Assembly.FullName.IndexOf("14.0.0.0") > 0)
                {
                    //2010
                    TIMER_NAME = "SharePoint 2010 Timer service";
                }
                return TIMER_NAME;
            }
        }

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

            SPTimerService timer = farm.TimerService;
            bool bErrors = false;
            string serviceName = timer.Name;

            //now restart timer service on all farm servers
            foreach (SPTimerServiceInstance timerInstance in timer.Instances)
            {
                try
                {
                    string server = timerInstance.Server.DisplayName;
                    ServiceController sc = new ServiceController(serviceName, server);

                    Console.WriteLine("Restarting {0} on server {1}...", TimerServiceName, server);
                    Console.WriteLine("The {0} is stopping.", TimerServiceName);

                    // Only a running service is restarted. A stopped or paused one is skipped with
                    // a message and no error flag, and the finally block still prints the
                    // separator.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        Console.WriteLine("Can't restart {0}. It must be enabled and running.", TimerServiceName);
                        continue;
                    }

                    if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
                    {
                        // Stop and Start each wait with no timeout, so a service that never
                        // reaches the target state blocks the command.
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                    Console.WriteLine("The {0} was stopped successfully.", TimerServiceName);

                    // One-second pause between the confirmed stop and the start request.
                    Thread.Sleep(1000);

                    Console.WriteLine("The {0} is starting.", TimerServiceName);
                    // After the wait the status is Stopped, so this branch runs. Start is issued
                    // only from a stopped or stop-pending state.
                    if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                        Console.WriteLine("The {0} was started successfully.", TimerServiceName);
                    }
                    
                }
                catch (Exception ex)
                {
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

        #endregion
    }
}
