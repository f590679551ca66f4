using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

using example;
using platform;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // The server stand-in on a free 127.0.0.1 port, with a data file of its own that a test may edit.
    public sealed class PlatformServerFixture : IDisposable
    {
        public readonly string url;
        readonly string dataPath = Path.GetTempFileName();
        readonly Process server;

        public PlatformServerFixture()
        {
            // Port 0 lets the system choose a free loopback port; stopping the listener releases
            // it for the server to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // The data file must exist before the server starts reading it.
            Edit(launcher => { });
            server = Process.Start(new ProcessStartInfo("dotnet", "PlatformServer.dll --urls " + url + " --data " + dataPath)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            // Draining the redirected output keeps the server from blocking on a full pipe.
            server.BeginOutputReadLine();

            // Polls every 100 ms until the server accepts a connection; after 30 seconds the
            // exception is no longer caught, so the fixture fails.
            for (DateTime deadline = DateTime.Now.AddSeconds(30); ; System.Threading.Thread.Sleep(100))
            {
                try
                {
                    new TcpClient("127.0.0.1", new Uri(url).Port).Dispose();
                    break;
                }
                catch (SocketException) when (DateTime.Now < deadline)
                {
                }
            }
        }

        // Rewrites the data file from the shipped one, with app 1001's launcher data changed by edit.
        public void Edit(Action<JObject> edit)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            edit((JObject)data["1001"]["launcher"]);
            File.WriteAllText(dataPath, data.ToString());
        }

        public void Dispose()
        {
            server.Kill(true);
            File.Delete(dataPath);
        }
    }

    [CollectionDefinition("sdk")]
    public class SdkCollection : ICollectionFixture<PlatformServerFixture>
    {
    }

    // Joins the SDK as the example does: Platform.Init with the example's launcher, frames run by the engine's loop.
    [Collection("sdk")]
    public abstract class SdkTest : IDisposable
    {
        protected readonly PlatformServerFixture server;
        protected readonly ExampleLauncher launcher = new ExampleLauncher() { server = SERVER_TYPE.DEV, language = SystemLanguage.English, region = REGION.KOREA };
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        readonly MonoBehaviour host = new GameObject().AddComponent<MonoBehaviour>();

        protected SdkTest(PlatformServerFixture server)
        {
            this.server = server;
            // Every test starts from the shipped data, even if an earlier test edited it.
            server.Edit(launcher => { });
            Environment.SetEnvironmentVariable("WEB_REQUEST_SERVER", server.url);
            Console.SetOut(output);
            Platform.Init("1001", "1.0.0", launcher, true);
        }

        /// <summary>
        /// Expected outputs are written with \n, so line breaks are made the same on every system.
        /// </summary>
        protected string Output { get { return output.ToString().Replace(Environment.NewLine, "\n"); } }

        // Runs frames until no coroutine is left or the launcher is told of a failure.
        protected void Run(IEnumerator routine = null)
        {
            if (routine != null) host.StartCoroutine(routine);
            DateTime deadline = DateTime.Now.AddSeconds(10);
            // Also stops after 10 seconds, so a coroutine that never ends cannot hang the test.
            while (launcher.failed == false && MonoBehaviour.RunFrame() && DateTime.Now < deadline)
            {
            }
        }

        // Runs the steps in order; true when the flow went on past the last one.
        protected bool RunToEnd(params IEnumerator[] steps)
        {
            bool end = false;
            Run(Steps(steps, () => end = true));
            return end;
        }

        static IEnumerator Steps(IEnumerator[] steps, Action end)
        {
            foreach (IEnumerator step in steps)
            {
                // A nested routine runs to its end before the next step starts.
                yield return step;
            }
            // Reached only if no failure stopped the frames first.
            end();
        }

        public void Dispose()
        {
            SceneManager.LoadScene("Test");
            // Cleared so that Run does not stop at once and the scene load gets its frames.
            launcher.failed = false;
            Run();
            Console.SetOut(console);
        }
    }
}
