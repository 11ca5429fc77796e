/*
 * Runs an executable assembly in a child application domain and attaches diagnostic exception
 * handlers at several levels. Run first hooks Windows Forms thread exceptions and the current
 * domain's unhandled exceptions. It then creates the child, hooks the child's unhandled exceptions
 * too, executes the assembly, and unloads the child in a finally block. The CreateDomain override
 * also subscribes each domain it creates to first-chance notifications, which write every thrown
 * exception to the trace. The unhandled-exception and thread-exception handlers show a message box
 * and can end the Windows Forms message loop.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AppDomainManagers
{
    [ComVisible(true)]
    [Guid("AF469245-E287-4045-9A23-06C2B2AE801A")]
    public sealed class AppDomainManagerExperimental : AppDomainManager, IAppDomainManager
    {
        public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
        {
            // Asks for registration with the unmanaged host for each domain this manager
            // initializes.
            this.InitializationFlags = AppDomainManagerInitializationOptions.RegisterWithHost;
        }

        void Trace(string location)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("AppDomain: {0}, AppDomainManagerExperimental::{1}", 
                AppDomain.CurrentDomain.FriendlyName, location));
        }

        public AppDomainManagerExperimental() 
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

            // The handler fires for every exception thrown in the child before any catch block
            // runs, including exceptions that are later handled. The trace can therefore be noisy
            // even for runs that succeed.
            appDomain.FirstChanceException += AppDomainFirstChanceException;

            return appDomain;
        }

        public static void AppDomainFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Console.Error.WriteLine("AppDomainFirstChanceException - First Chance Exception");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AppDomainFirstChanceException - First Chance Exception");
            sb.AppendLine(e.Exception.ToString());

            System.Diagnostics.Trace.WriteLine(sb.ToString());
        }

        public static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("CurrentDomainUnhandledException - Unhandled Exception");
                Console.WriteLine("Unhandled Exception");
                Console.Write(e.ToString());

                Exception ex = (Exception)e.ExceptionObject;
                MessageBox.Show("Whoops! Please contact the developers with the following information:\n\n" + ex.Message + ex.StackTrace,
                    "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // Placed in finally so the application is still asked to exit if writing to the
                // console or showing the message box throws.
                Application.Exit();
            }
        }

        public static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Defaults to Abort so that if MessageBox.Show throws, the finally block still exits
            // the application. Choosing Retry or Ignore leaves the application running.
            DialogResult result = DialogResult.Abort;
            try
            {
                result = MessageBox.Show("Whoops! Please contact the developers with the following information:\n\n" +
                        e.Exception.Message + e.Exception.StackTrace, "Application Error",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
            }
            finally
            {
                if (result == DialogResult.Abort)
                {
                    Application.Exit();
                }
            }
        }

        public void Run(string assemblyFilename, string friendlyName) 
        {
            Trace("Run");

            // Application.ThreadException receives exceptions raised on Windows Forms UI threads.
            // Both hooks are attached before the assembly runs, so they cover its whole lifetime.
            Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomainUnhandledException);

            if (AppDomain.CurrentDomain.IsFullyTrusted)
            {
                System.Diagnostics.Trace.WriteLine("IsFullyTrusted = Yes");
            }

            if (!File.Exists(assemblyFilename))
            {
                System.Diagnostics.Trace.WriteLine("Application cannot be found");
                return;
            }

            // When this class is the current domain's manager, this call is routed through the
            // CreateDomain override, which adds the first-chance handler.
            AppDomain appDomain = AppDomain.CreateDomain(friendlyName);
            appDomain.UnhandledException += AppDomainUnhandledException;

            try
            {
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
                // Unload happens whether execution returns normally or throws.
                AppDomain.Unload(appDomain);
            }
        }
    }
}
