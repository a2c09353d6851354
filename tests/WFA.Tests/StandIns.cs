using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace WFA.Tests
{
    /// <summary>
    /// Starts the built stand-ins of stubs/ as their own process, selects stubs/wfa.config for the
    /// module's settings and keeps what the stand-ins print.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        private readonly Process process;
        private readonly ConcurrentQueue<string> printed = new ConcurrentQueue<string>();

        public StandIns()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test output directory until it reaches the folder holding
            // WFA.slnx.
            while (!File.Exists(Path.Combine(root, "WFA.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // This must be set before any setting is read, so that the module's settings,
            // including the clone service address, come from the stub config.
            AppContext.SetData("APP_CONFIG_FILE", Path.Combine(root, "stubs", "wfa.config"));
            // For example, a base directory of …/tests/WFA.Tests/bin/Debug/net8.0/ becomes
            // …/stubs/bin/Debug/net8.0/, where Stubs.dll was built.
            string stubs = AppContext.BaseDirectory.Replace(Path.Combine("tests", "WFA.Tests"), "stubs");
            process = new Process { StartInfo = new ProcessStartInfo("dotnet", "Stubs.dll")
                { WorkingDirectory = stubs, RedirectStandardOutput = true, UseShellExecute = false } };
            // A null Data marks the end of the output stream and is not recorded.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) printed.Enqueue(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            using HttpClient client = new HttpClient();
            for (int i = 0; ; i++)
            {
                try
                {
                    // GetStringAsync throws on a refused connection or a non-success status, so
                    // both ports have to answer before the constructor returns.
                    client.GetStringAsync("http://localhost/rest/system").Wait();
                    client.GetStringAsync("http://localhost:8143/kamino/public/api").Wait();
                    return;
                }
                catch (AggregateException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(300);
                }
            }
        }

        /// <summary>Waits a little for the stand-ins to print a line that holds the text.</summary>
        public bool Printed(string text)
        {
            // Polls up to 50 times, 100 ms apart, for about five seconds in all; recorded lines
            // are never cleared, so a line printed for an earlier test also counts.
            for (int i = 0; i < 50 && !printed.Any(line => line.Contains(text)); i++)
            {
                Thread.Sleep(100);
            }
            return printed.Any(line => line.Contains(text));
        }

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
