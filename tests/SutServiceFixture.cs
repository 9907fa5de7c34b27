using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace JaldeMex.SutBrick.Tests
{
    /// <summary>
    /// Runs the stand-in SUT service in a process of its own, with the improvement program on.
    /// </summary>
    public sealed class SutServiceFixture : IDisposable
    {
        readonly ImprovementProgramSetting setting = new ImprovementProgramSetting();
        Process service;

        public SutServiceFixture()
        {
            setting.Set("True");
            Start();
        }

        public void Start()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SutService.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            service = Process.Start(startInfo);
            // What it prints is read and dropped, so a full output pipe never stops it.
            service.BeginOutputReadLine();

            using (SutConnect sut = new SutConnect())
            {
                string message;
                Assert.True(WaitUntil(() => sut.PingService(out message)), "The stand-in service did not start");
            }
        }

        public void Stop()
        {
            service.Kill();
            service.WaitForExit();
        }

        /// <summary>Polls the condition for at most 20 s.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            Stop();
            setting.Dispose();
        }
    }
}
