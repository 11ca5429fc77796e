using Xunit;

namespace Tests
{
    public class DotNetTests
    {
        /// <summary>
        /// With MONO_NO_UNLOAD set, mono skips AppDomain.Unload, so the managers' finally blocks
        /// cannot end a run.
        /// </summary>
        static (int ExitCode, string Out, string Error) DotNet(string arguments) =>
            Mono.Run(Mono.Bin("DotNet.exe") + " " + arguments, noUnload: true);

        [Theory]
        [InlineData("Echoer")]
        [InlineData("Redirector")]
        [InlineData("Supervisor")]
        [InlineData("Experimental")]
        public void RunsSampleApp4InANewDomain(string manager)
        {
            var run = DotNet(manager + " " + Mono.Bin("SampleApp4.exe"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("AppDomainManager" + manager + "::.ctor", run.Out);
            Assert.Contains("AppDomainManager" + manager + "::Run", run.Out);
            // Requiring an index above 0 means earlier output, such as the constructor trace, must
            // come first.
            int answer = run.Out.IndexOf("Answer: ping pong");
            Assert.True(answer > 0);
            // "ExitCode=" comes from the manager after ExecuteAssembly returns, so it must follow
            // the application's answer.
            Assert.True(run.Out.IndexOf("ExitCode=0") > answer);
        }

        [Theory]
        [InlineData("Echoer")]
        [InlineData("Redirector")]
        [InlineData("Supervisor")]
        [InlineData("Experimental")]
        public void CatchesTheCrashOfSampleApp2(string manager)
        {
            var run = DotNet(manager + " " + Mono.Bin("SampleApp2.exe"));

            // Exit code 0 shows that Run caught the crash instead of letting the host die.
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Calling TestLib.BuggyBits.Crash()", run.Out);
            // The Redirector only traces it; the others print it on standard error too.
            Assert.Contains("Unhandled Exception in SampleApp2", run.Out + run.Error);
        }

        [Theory]
        [InlineData("Echoer")]
        [InlineData("Redirector")]
        [InlineData("Sandboxer")]
        [InlineData("Supervisor")]
        [InlineData("Experimental")]
        public void SaysAMissingFileCannotBeFound(string manager)
        {
            // Sandboxer is listed here because the missing-file check is expected to be the same
            // for every manager.
            var run = DotNet(manager + " " + Mono.Bin("Missing.exe"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Application cannot be found", run.Out);
            Assert.DoesNotContain("ExitCode=", run.Out);
        }

        [Theory]
        [InlineData("Echoer", "Usage: DotNet")]
        [InlineData("Unknown SampleApp4.exe", "No AppDomainManager named Unknown")]
        public void RefusesWhatItCannotRun(string arguments, string message)
        {
            var run = DotNet(arguments);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains(message, run.Error);
        }
    }
}
