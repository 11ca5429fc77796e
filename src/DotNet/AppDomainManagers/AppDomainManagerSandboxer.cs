/*
 * Runs an executable assembly in a partial-trust child domain. Its grant is limited to execution,
 * user interface, and read access to the assembly's own directory. Run builds the setup and
 * permission set, creates the sandboxed domain, executes the assembly, and reports security
 * exceptions separately from other failures before unloading the domain. The CreateDomain override
 * traces the new domain's probing paths and each item of its assembly evidence.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Policy;

namespace AppDomainManagers
{
    [ComVisible(true)]
    [Guid("6EDB860E-363E-4D22-BBBE-2868C475217B")]
    public sealed class AppDomainManagerSandboxer : AppDomainManager, IAppDomainManager
    {
        public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
        {
            this.InitializationFlags = AppDomainManagerInitializationOptions.RegisterWithHost;
        }

        void Trace(string location)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("AppDomain: {0}, AppDomainManagerSandboxer::{1}", 
                AppDomain.CurrentDomain.FriendlyName, location));
        }

        public AppDomainManagerSandboxer() 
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

            // Writes one trace line per assembly-supplied evidence item of the new domain; host
            // evidence is not enumerated here.
            IEnumerator e = appDomain.Evidence.GetAssemblyEnumerator();
            while (e.MoveNext())
            {
                System.Diagnostics.Trace.WriteLine(e.Current);
            }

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

            AppDomainSetup setup = new AppDomainSetup();
            // The application base is the executable's folder, and the same path scopes the file
            // permissions below.
            setup.ApplicationBase = new FileInfo(assemblyFilename).DirectoryName;

            // Starts from an empty set, so the child receives only what is added here: execution
            // rights, unrestricted UI, and path discovery plus read access within the application
            // base. Writing a file, for example, would be denied with a SecurityException.
            PermissionSet permSet = new PermissionSet(PermissionState.None);
            permSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
            permSet.AddPermission(new UIPermission(PermissionState.Unrestricted));
            permSet.AddPermission(new FileIOPermission(FileIOPermissionAccess.PathDiscovery, AccessControlActions.View, setup.ApplicationBase));
            permSet.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, AccessControlActions.View, setup.ApplicationBase));

            AppDomain appDomain = null;
            try
            {
                // Empty, so no assembly in the child is granted full trust; every assembly there
                // runs under permSet.
                StrongName[] fullTrustAssemblies = new StrongName[] {};
                // The child reuses the host domain's evidence.
                appDomain = AppDomain.CreateDomain(friendlyName, AppDomain.CurrentDomain.Evidence, setup, permSet, fullTrustAssemblies);
            }
            catch (Exception ex)
            {
                string createMessage = string.Format("Failed to create AppDomain for {0}", Path.GetFileNameWithoutExtension(assemblyFilename));
                Trace(createMessage);
                System.Diagnostics.Trace.WriteLine(ex);
                Console.Error.WriteLine(createMessage);
                // Returns early so ExecuteAssembly is never attempted without a domain.
                return;
            }

            try {
                int exitCode = appDomain.ExecuteAssembly(assemblyFilename);

                System.Diagnostics.Trace.WriteLine(string.Format("ExitCode={0}", exitCode));
            }
            catch (SecurityException se)
            {
                string message = string.Format("Security Exception in {0}", Path.GetFileNameWithoutExtension(assemblyFilename));
                Trace(message);
                System.Diagnostics.Trace.WriteLine(se);
                Console.Error.WriteLine(message);
            }
            catch (Exception ex)
            {
                string message = string.Format("Unhandled Exception in {0}", Path.GetFileNameWithoutExtension(assemblyFilename));
                Trace(message);
                System.Diagnostics.Trace.WriteLine(ex);
                Console.Error.WriteLine(message);
            }
            finally
            {
                if (appDomain != null)
                {
                    AppDomain.Unload(appDomain);
                }
            }
        }
    }
}
