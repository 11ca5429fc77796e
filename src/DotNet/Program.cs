// Does the unmanaged CLR host's part, which Mono has no hosting for: the runtime
// creates the AppDomainManager and calls InitializeNewDomain, the manager registers
// with the host, and the host calls IAppDomainManager.Run.
using System;
using System.IO;
using AppDomainManagers;

namespace DotNet
{
    class Program
    {
        /// <summary>
        /// Exit code 1 only means bad arguments. Once Run is reached, the result is 0 even if the
        /// file is missing or the application crashed.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: DotNet <Echoer|Redirector|Sandboxer|Supervisor|Experimental> <assembly> [friendlyName]");
                return 1;
            }

            // A name without an assembly is looked up only in this assembly and mscorlib, so every
            // manager must live here.
            Type type = Type.GetType("AppDomainManagers.AppDomainManager" + args[0]);
            if (type == null)
            {
                Console.Error.WriteLine("No AppDomainManager named {0}", args[0]);
                return 1;
            }

            AppDomainManager manager = (AppDomainManager)Activator.CreateInstance(type);
            // The current domain's setup is passed, as the runtime would pass it to a manager it
            // created.
            manager.InitializeNewDomain(AppDomain.CurrentDomain.SetupInformation);

            string assemblyFilename = Path.GetFullPath(args[1]);
            // This defaults to the file name without extension, e.g. "/apps/SampleApp4.exe" gives
            // "SampleApp4".
            string friendlyName = args.Length > 2 ? args[2] : Path.GetFileNameWithoutExtension(assemblyFilename);
            ((IAppDomainManager)manager).Run(assemblyFilename, friendlyName);
            return 0;
        }
    }
}
