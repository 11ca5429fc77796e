/*
 * Runs an executable assembly in a child domain whose assembly probing is redirected to the
 * plugins and bin folders beside the executable. Run builds an AppDomainSetup from the assembly's
 * directory and passes it to AppDomain.CreateDomain. The CreateDomain override fills any probing
 * setting the caller left null with the current domain's value, then traces the resulting base and
 * private paths. The child is unloaded in a finally block after execution.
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
    [Guid("979EB8A6-DA13-4C5E-9253-42DEEBC707D2")]
    public sealed class AppDomainManagerRedirector : AppDomainManager, IAppDomainManager
    {
        public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
        {
            this.InitializationFlags = AppDomainManagerInitializationOptions.RegisterWithHost;
        }

        void Trace(string location)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("AppDomain: {0}, AppDomainManagerRedirector::{1}", 
                AppDomain.CurrentDomain.FriendlyName, location));
        }

        public AppDomainManagerRedirector() 
        {
            Trace(".ctor");
        }

        public override AppDomain CreateDomain(
            string friendlyName,
            Evidence securityInfo,
            AppDomainSetup appDomainInfo)
        {
            Trace(string.Format("CreateDomain({0})", friendlyName));

            // Each null setting is inherited from the parent domain, so a child created with a
            // partial setup still probes where the parent does. Values the caller did set, such as
            // the ones Run builds, are kept as given.
            if (appDomainInfo.ApplicationBase == null)
            {
                appDomainInfo.ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            }
            if (appDomainInfo.PrivateBinPath == null)
            {
                appDomainInfo.PrivateBinPath = AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;
            }

            if (appDomainInfo.PrivateBinPathProbe == null)
            {
                appDomainInfo.PrivateBinPathProbe = AppDomain.CurrentDomain.SetupInformation.PrivateBinPathProbe;
            }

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
                return;
            }

            AppDomainSetup setup = new AppDomainSetup();
            // Any non-null value here removes the application base itself from the probing path.
            // Dependencies are then found only in the private bin folders listed below.
            setup.PrivateBinPathProbe = "*";

            string applicationBase = Path.GetDirectoryName(assemblyFilename);
            string privateBin = Path.Combine(applicationBase, "bin");
            string privatePlugins = Path.Combine(applicationBase, "plugins");

            setup.ApplicationBase = applicationBase;
            // Example: for C:\apps\tool\app.exe the base is C:\apps\tool and the private path is
            // C:\apps\tool\plugins;C:\apps\tool\bin. Because plugins is listed first, it is
            // searched before bin.
            setup.PrivateBinPath = privatePlugins + ";" + privateBin;

            // This passes the setup built above, so the CreateDomain override keeps these values
            // rather than inheriting the parent's.
            AppDomain appDomain = AppDomain.CreateDomain(friendlyName, null, setup);

            try {
                int exitCode = appDomain.ExecuteAssembly(assemblyFilename);

                System.Diagnostics.Trace.WriteLine(string.Format("ExitCode={0}", exitCode));
                System.Diagnostics.Trace.WriteLine("Executed Run");
            }
            catch (Exception)
            {
                // Failures are only traced here; nothing is written to the console.
                System.Diagnostics.Trace.WriteLine(string.Format("Unhandled Exception in {0}", Path.GetFileNameWithoutExtension(assemblyFilename)));
            }
            finally
            {
                AppDomain.Unload(appDomain);
            }
        }
    }
}
