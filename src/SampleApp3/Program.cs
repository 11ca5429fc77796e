/*
 * Creates TestLib.BuggyBits inside a second application domain and calls Crash on it through the
 * TestIface.IBuggyBits interface. A handler on the default domain reports any exception that
 * escapes Main and ends the process with exit code -1.
 */
using System;

namespace SampleApp3
{
  class Program
  {
    static void Main(string[] args)
    {
      Console.WriteLine("Program Started");
      System.Diagnostics.Trace.WriteLine("SampleApp3: Enter - Program::Main");

      Console.WriteLine("Installing Unhandled Exception Handler on CurrentDomain");
      // Registered before the domain is created and Crash is called, so an exception escaping Main
      // reaches this handler.
      System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

      Console.WriteLine("Creating AppDomain");
      System.AppDomain newAppDomain = System.AppDomain.CreateDomain("Domain.BuggyBits");

      // The as cast yields null when the unwrapped object does not implement IBuggyBits, which
      // takes the else branch.
      TestIface.IBuggyBits buggyBits = newAppDomain.CreateInstanceAndUnwrap("TestLib", "TestLib.BuggyBits") as TestIface.IBuggyBits;
      if (buggyBits != null)
      {
        Console.WriteLine("Created type TestLib.BuggyBits inside new AppDomain");
        Console.WriteLine("Calling TestLib.BuggyBits.Crash()");
        buggyBits.Crash();
      }
      else
      {
        Console.WriteLine("Failed to create type TestLib.BuggyBits");
      }

      // Reached only if Crash returns normally.
      System.Diagnostics.Trace.WriteLine("SampleApp3: Leave - Program::Main");
      Console.WriteLine("Program Ended");
    }

    static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        Console.WriteLine("Program::CurrentDomainUnhandledException");
      }
      finally
      {
        Console.WriteLine("Unhandled Exception Detected");
        Console.WriteLine("Exiting");
        // Runs in finally, so the process exits with -1 even if the console write above throws.
        Environment.Exit(-1);
      }
    }
  }
}
