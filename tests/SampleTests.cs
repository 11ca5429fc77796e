/*
 * Runs each sample program under mono through the Mono helper and checks its exit code and what it
 * writes; SampleApp6 also gets a fresh temporary folder as its working directory and must leave
 * file.txt there.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SampleTests
    {
        [Fact]
        public void SampleApp2DiesOfTheCrashInTheOtherDomain()
        {
            var run = Mono.Run(Mono.Bin("SampleApp2.exe"));

            // A nonzero exit with no "Program Ended" shows the exception ended the process before
            // Main finished.
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Calling TestLib.BuggyBits.Crash()", run.Out);
            Assert.Contains("NotImplementedException", run.Error);
            Assert.DoesNotContain("Program Ended", run.Out);
        }

        [Fact]
        public void SampleApp3HandlesTheCrashAndExits()
        {
            var run = Mono.Run(Mono.Bin("SampleApp3.exe"));

            Assert.Equal(255, run.ExitCode);
            // The embedded \n separators require these lines to appear in this order with nothing
            // between them.
            Assert.Contains("Program::CurrentDomainUnhandledException\nUnhandled Exception Detected\nExiting", run.Out);
        }

        [Fact]
        public void SampleApp4AsksBothDomainsAndUnloadsThem()
        {
            var run = Mono.Run(Mono.Bin("SampleApp4.exe"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Answer: ping pong\nUnloading AppDomains\nSampleApp4: Leave - Program::Main\nProgram Ended", run.Out);
        }

        [Fact]
        public void SampleApp5PrintsInTheChildDomain()
        {
            var run = Mono.Run(Mono.Bin("SampleApp5.exe"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Program Started\nSampleApp5: Enter - Program::Main\n--- abc ---\nSampleApp5: Leave - Program::Main\nProgram Ended", run.Out);
        }

        [Fact]
        public void SampleApp6WritesTheTimeOfTheRun()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            DateTime before = DateTime.Now;

            var run = Mono.Run(Mono.Bin("SampleApp6.exe"), folder);

            DateTime after = DateTime.Now;
            Assert.Equal(0, run.ExitCode);
            // Accepts any whole second from before up to two past the elapsed span; a 1.4 s run
            // gives (int)1.4 + 2 = 3 candidates: before, before+1 s and before+2 s.
            var times = Enumerable.Range(0, (int)(after - before).TotalSeconds + 2).Select(s => before.AddSeconds(s).ToLongTimeString());
            Assert.Contains(File.ReadAllText(Path.Combine(folder, "file.txt")), times);
            // Runs only after every assert passes, so a failing run leaves the folder behind.
            Directory.Delete(folder, true);
        }
    }
}
