/*
 * Creates a separate application domain, builds TestLib's BuggyBits object inside it through a
 * proxy, calls its Crash method, and logs progress to the console and trace.
 */
using System;
using TestIface;
using System.Diagnostics;

namespace SampleApp2
{
  class Program
  {
    static void Main(string[] args)
    {
      Console.WriteLine("Program Started");
      Trace.WriteLine("SampleApp2: Enter - Program::Main");
      AppDomain ad = AppDomain.CreateDomain("Domain for object BuggyBits");
      // The "as" cast yields null when the created object does not implement IBuggyBits, which
      // sends control to the failure branch.
      IBuggyBits bb = ad.CreateInstanceAndUnwrap("TestLib", "TestLib.BuggyBits") as IBuggyBits;
      if (bb != null)
      {
        Console.WriteLine("Created type TestLib.BuggyBits");
        Console.WriteLine("Calling TestLib.BuggyBits.Crash()");
        bb.Crash();
      }
      else
      {
        Console.WriteLine("Failed to create type TestLib.BuggyBits");
      }
      // Reached only if Crash returns without throwing.
      Trace.WriteLine("SampleApp2: Leave - Program::Main");
      Console.WriteLine("Program Ended");
    }
  }
}
