/*
 * Loads two responder types from the TestLib assembly into separate AppDomains, calls each through
 * an interface proxy, prints their combined answer and then unloads both domains.
 */
using System;
using System.Diagnostics;

namespace SampleApp4
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Program Started");
            Trace.WriteLine("SampleApp4: Enter - Program::Main");
            Console.WriteLine("Creating AppDomains");

            AppDomain appDomainA = AppDomain.CreateDomain("Domain for object A");
            AppDomain appDomainB = AppDomain.CreateDomain("Domain for object B");

            // The `as` casts give null when the created object doesn't implement the expected
            // interface.
            TestIface.IA refA = appDomainA.CreateInstanceAndUnwrap("TestLib", "TestLib.PingResponder") as TestIface.IA;
            TestIface.IB refB = appDomainB.CreateInstanceAndUnwrap("TestLib", "TestLib.PongResponder") as TestIface.IB;

            // If either cast gave null, no call is made.
            if (refA != null && refB != null)
            {
                string a = refA.Ping();
                string b = refB.Pong();
                Console.WriteLine(string.Format("Answer: {0} {1}", a, b));
            }
                
            Console.WriteLine("Unloading AppDomains");
            // Unloading follows the calls because the proxies can't be used once their domains are
            // gone.
            AppDomain.Unload(appDomainA);
            AppDomain.Unload(appDomainB);
            Trace.WriteLine("SampleApp4: Leave - Program::Main");
            Console.WriteLine("Program Ended");

        }
    }
}
