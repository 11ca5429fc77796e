/*
 * Declares the COM-visible Run entry point a host calls to execute an assembly in a named domain.
 */
using System.Runtime.InteropServices;

namespace AppDomainManagers
{
    [ComVisible(true)]
    [Guid("E18F6C9C-CB32-4057-96AB-708B47467338")]
    public interface IAppDomainManager
    {
        void Run(string assemblyFilename, string friendlyName);
    }
}
