using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Windows.Forms;

namespace AppDomainManagers
{
    [ComVisible(true)]
    [Guid("0C02FE66-023A-4967-A44C-6ABDE3F00B18")]
    public sealed class AppDomainManagerSupervisor : AppDomainManager, IAppDomainManager
    {
        public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
        {
            this.InitializationFlags = AppDomainManagerInitializationOptions.RegisterWithHost;
        }

        void Trace(string location)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("AppDomain: {0}, AppDomainManagerSupervisor::{1}",
                AppDomain.CurrentDomain.FriendlyName, location));
        }

        public AppDomainManagerSupervisor() 
        {
            Trace(".ctor");
        }

        public override AppDomain CreateDomain(
            string friendlyName,
            Evidence securityInfo,
            AppDomainSetup appDomainInfo)
        {
            Trace("CreateDomain");
            System.Diagnostics.Trace.WriteLine(string.Format("AppDomain::CreateDomain({0})", friendlyName));

            AppDomain appDomain = base.CreateDomain(friendlyName, securityInfo, appDomainInfo);

            appDomain.FirstChanceException += AppDomainFirstChanceException;

            return appDomain;
        }

        /// <summary>
        /// Only the outer exception and its first inner exception are printed. Deeper inner
        /// exceptions are dropped.
        /// </summary>
        public static void AppDomainFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AppDomainFirstChanceException - First Chance Exception");
            sb.AppendLine("---------- Outer Exception ---------");
            sb.AppendLine(e.Exception.Message);
            sb.AppendLine(e.Exception.StackTrace);
            if (e.Exception.InnerException != null)
            {
                sb.AppendLine("---------- Inner Exception ---------");
                sb.AppendLine(e.Exception.InnerException.Message);
                sb.AppendLine(e.Exception.InnerException.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine(sb.ToString());
            // This goes to standard error as well, so a first-chance exception is visible without
            // a trace listener.
            Console.Error.WriteLine(sb.ToString());
        }

        public void Run(string assemblyFilename, string friendlyName) 
        {
            Trace("Run");

            if (AppDomain.CurrentDomain.IsFullyTrusted)
            {
                System.Diagnostics.Trace.WriteLine("IsFullyTrusted = Yes");
            }

            if (!File.Exists(assemblyFilename))
            {
                System.Diagnostics.Trace.WriteLine("Application cannot be found");
                return;
            }

            AppDomainSetup setup = new AppDomainSetup();
            // With a probe value set, ApplicationBase is not probed, so the host's own directory
            // is listed first to keep its assemblies reachable.
            setup.PrivateBinPathProbe = "*";

            string applicationBase = Path.GetDirectoryName(assemblyFilename);
            string privateBin = Path.Combine(applicationBase, "bin");
            string privatePlugins = Path.Combine(applicationBase, "plugins");

            setup.ApplicationBase = applicationBase;
            // For a host in "/host/" and an assembly in "/apps", this gives
            // "/host/;/apps/plugins;/apps/bin".
            setup.PrivateBinPath = AppDomain.CurrentDomain.BaseDirectory + ";" + privatePlugins + ";" + privateBin;

            AppDomain appDomain = AppDomain.CreateDomain(friendlyName, null, setup);

            Trace("Run");
            try
            {
                int exitCode = appDomain.ExecuteAssembly(assemblyFilename);

                // This goes through Trace, so the line carries the domain prefix; "ExitCode=0" is
                // still found as a substring.
                Trace(string.Format("ExitCode={0}", exitCode));
                Trace("Executed Run");
            }
            catch (Exception)
            {
                string message = string.Format("Unhandled Exception in {0}", Path.GetFileNameWithoutExtension(assemblyFilename));
                Trace(message);
                Console.Error.WriteLine(message);
            }
            finally
            {
                AppDomain.Unload(appDomain);
            }
        }
    }
}
