/*
 * Hosts an executable assembly in a new child application domain and traces each step to
 * System.Diagnostics.Trace. Run checks that the file exists, creates the domain, executes the
 * assembly, logs the exit code, and unloads the domain in a finally block once it exists. The
 * CreateDomain override traces the new domain's application base and private bin path. The class
 * is exposed to COM under a fixed GUID, so an unmanaged host can call Run through
 * IAppDomainManager.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace AppDomainManagers
{
    [ComVisible(true)]
    [Guid("4552F241-B898-4078-BD12-25E33143563B")]
    public sealed class AppDomainManagerEchoer : AppDomainManager, IAppDomainManager
    {
        /// <summary>
        /// Asks the runtime to register this manager with the unmanaged host for each domain it
        /// initializes, so the host gets a reference to the manager.
        /// </summary>
        public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
        {
            this.InitializationFlags = AppDomainManagerInitializationOptions.RegisterWithHost;
        }

        /// <summary>
        /// Hands back the base class's security manager unchanged.
        /// </summary>
        public override System.Security.HostSecurityManager HostSecurityManager
        {
            get
            {
                return base.HostSecurityManager;
            }
        }

        void Trace(string location)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("AppDomain: {0}, AppDomainManagerEchoer::{1}", 
                AppDomain.CurrentDomain.FriendlyName, location));
        }

        public AppDomainManagerEchoer() 
        {
            Trace(".ctor");
        }

        public override AppDomain CreateDomain(
            string friendlyName,
            Evidence securityInfo,
            AppDomainSetup appDomainInfo)
        {
            Trace(string.Format("CreateDomain({0})", friendlyName));

            AppDomain appDomain = base.CreateDomain(friendlyName, securityInfo, appDomainInfo);

            System.Diagnostics.Trace.WriteLine("ApplicationBase: " + appDomain.SetupInformation.ApplicationBase);
            System.Diagnostics.Trace.WriteLine("PrivateBinPath: " + appDomain.SetupInformation.PrivateBinPath);

            return appDomain;
        }

        public void Run(string assemblyFilename, string friendlyName) 
        {
            Trace(string.Format("Run({0})", Path.GetFileName(assemblyFilename)));

            if (!File.Exists(assemblyFilename))
            {
                System.Diagnostics.Trace.WriteLine("Application cannot be found");
                Console.Error.WriteLine("Application cannot be found");
                return;
            }

            AppDomain appDomain = null;
            try
            {
                // AppDomain.CreateDomain goes through the current domain's manager. When this
                // class is that manager, the CreateDomain override above runs and logs the paths.
                appDomain = AppDomain.CreateDomain(friendlyName);

                int exitCode = appDomain.ExecuteAssembly(assemblyFilename);

                System.Diagnostics.Trace.WriteLine(string.Format("ExitCode={0}", exitCode));
            }
            catch (Exception)
            {
                string message = string.Format("Unhandled Exception in {0}", Path.GetFileNameWithoutExtension(assemblyFilename));
                Trace(message);
                Console.Error.WriteLine(message);
            }
            finally
            {
                if (appDomain != null)
                {
                    // Runs even when ExecuteAssembly throws. The null check covers CreateDomain
                    // failing before appDomain was assigned.
                    AppDomain.Unload(appDomain);
                }
            }
        }
    }
}
