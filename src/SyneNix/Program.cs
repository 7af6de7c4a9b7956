/*
 * Console entry point that accepts exactly two arguments, "-o" and one of two command names, and
 * runs the matching stsadm command class directly, printing its output. It exits with -2 for a bad
 * command line, otherwise with the command's own 0 or -1.
 */
using PelriRia.SharePoint.Statistics.stsadm;
using System;

namespace PelriRia.SharePoint.Statistics.altarel
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine();
            if (args.Length != 2)
            {
                ShowCommandLineError();
                return -2;
            }

            const string OPERATION = "-o";
            string strOperation = args[0];
            string command = args[1];

            // Validation happens before the switch, so the switch needs no default. Comparison is
            // case-sensitive: "-o mlstrestartsptimer" passes, while "-O mlstrestartsptimer" fails.
            if (strOperation != OPERATION || (command != "mlstrestartsptimer" && command != "mlstcopyappbincontent"))
            {
                ShowCommandLineError();
                return -2;
            }

            string output;
            int result = 0;
                
            switch (command)
            {
                case "mlstrestartsptimer":
                {
                    MLRestartSPTimer cmd = new MLRestartSPTimer();
                    // Passing null keyValues means the debug detail branch in Run is never taken
                    // from here.
                    result = cmd.Run(command, null, out output);
                    Console.WriteLine(output);
                    break;
                }
                case "mlstcopyappbincontent":
                {
                    MLCopyAppBinContent cmd = new MLCopyAppBinContent();
                    result = cmd.Run(command, null, out output);
                    Console.WriteLine(output);
                    break;
                }

            }
            
            return result;
        }

        private static void ShowCommandLineError()
        {
            Console.WriteLine("Command line error");
            Console.WriteLine();
            PrintUsage();
        }

        private static void PrintUsage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine(@"           altarel.exe -o mlstrestartsptimer");
            Console.WriteLine(@"           altarel.exe -o mlstcopyappbincontent");
        }

    }
}
