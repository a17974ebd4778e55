// Test helper: a device stand-in from stubs/ on its own socat pty pair, started and stopped by the test.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

// SendWaitData polls the port for its whole read timeout and keeps a core busy; tests one at a time leave the stand-ins a core to answer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORROZO.Framework.Module.Tests
{
    sealed class StandIn : IDisposable
    {
        readonly Process socat;
        readonly SerialPort device;

        /// <summary>
        /// 라이브러리가 여는 포트
        /// </summary>
        public string Port { get; }

        public StandIn(string kind, params string[] values)
        {
            Port = Path.Combine(Path.GetTempPath(), $"tty{kind}{Guid.NewGuid():N}");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Port}.dev");
            // This waits at most 100 times 50 ms, or 5 s, for both links to appear.
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(Port + ".dev")); i++)
                Thread.Sleep(50);
            device = new SerialPort(Port + ".dev");
            device.Open();
            Func<string, string> answer = Stubs.Program.Create(kind, values);
            // A background thread does not keep the test process alive.
            new Thread(() => Stubs.Program.Serve(device, answer)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Closing the device end first makes ReadTo throw, which ends Serve before socat is
            // killed.
            device.Close();
            socat.Kill();
            socat.WaitForExit();
            File.Delete(Port);
            File.Delete(Port + ".dev");
        }
    }
}
