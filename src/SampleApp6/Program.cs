/*
 * Writes the current local time to file.txt between console and trace start and end messages;
 * defining TRACE keeps the Trace calls compiled in.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.IO;

namespace SampleApp6
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Console.WriteLine("Program Started");
            Trace.WriteLine("SampleApp6: Enter - Program::Main");

            // Overwrites any existing file.txt; disposing the writer at the block's end flushes
            // the time to disk.
            using (StreamWriter outputFile = new StreamWriter("file.txt")){

                outputFile.Write(DateTime.Now.ToLongTimeString());
            }

            Trace.WriteLine("SampleApp6: Leave - Program::Main");
            System.Console.WriteLine("Program Ended");

        }
    }
}
