/*
 * Creates a separate AppDomain, builds a printer object inside it through the shared
 * IPrettyPrinter interface, prints one string with it, then unloads that domain.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using TestIface;

namespace SampleApp5 {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("Program Started");
            Trace.WriteLine("SampleApp5: Enter - Program::Main");

            //Create a new AppDomain and load our MarshalByReference type
            var childDomain = AppDomain.CreateDomain("Domain for object BuggyBits");
            // The as cast yields null rather than throwing if the created object doesn't implement
            // IPrettyPrinter, so printing is skipped.
            var pp = childDomain.CreateInstanceAndUnwrap("TestLib", "TestLib.PrettyPrinter") as IPrettyPrinter;
            if (pp != null) {
                pp.Print("abc");
            }
            // After unloading, the proxy in pp no longer reaches a live domain, so it must not be
            // used past here.
            AppDomain.Unload(childDomain);

            Trace.WriteLine("SampleApp5: Leave - Program::Main");
            Console.WriteLine("Program Ended");
        }
    }
}
