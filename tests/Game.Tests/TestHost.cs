// Tiny helpers for the game's tests: a player started the way the host starts one (Host.Start from the host's
// build) on a fresh persistent folder, and the game server stand-in run from its build on a free loopback port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Quavinix;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    static class TestHost
    {
        /// <summary>
        /// Found once, when TestHost is first used.
        /// </summary>
        public static readonly string Repo = FindRepo();

        // From the test's build, else from this source file (a build under --artifacts-path lies outside the repository).
        static string FindRepo([CallerFilePath] string source = "")
        {
            // The loop climbs until GetDirectoryName returns null at the root; the compile-time
            // source path is the fallback.
            foreach (string start in new[] { AppContext.BaseDirectory, source })
                for (string dir = start; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
                    if (File.Exists(Path.Combine(dir, "Program.sln")))
                        return dir;
            throw new InvalidOperationException("repository root not found");
        }

        // A project's built dll: beside this test's build (artifacts layout or the project's own bin), else built now.
        public static string Built(string projectDir, string name)
        {
            string testDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string config = Path.GetFileName(testDir);                          // artifacts: "debug"
            string[] candidates =
            {
                Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(testDir)), name, config, name + ".dll"),
                Path.Combine(Repo, projectDir, "bin", Path.GetFileName(Path.GetDirectoryName(testDir)), config, name + ".dll"),
            };
            string found = candidates.FirstOrDefault(File.Exists);
            if (found != null) return found;
            string output = Path.Combine(Path.GetTempPath(), "game-tests-build", name);
            // Allowed three minutes (180000 ms); a timeout or failed build throws.
            Run("dotnet", "build \"" + Path.Combine(Repo, projectDir) + "\" -o \"" + output + "\"", 180000);
            return Path.Combine(output, name + ".dll");
        }

        static void Run(string file, string args, int timeoutMs)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Both streams are drained so the child never blocks on a full pipe.
                p.StandardOutput.ReadToEndAsync();
                p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs) || p.ExitCode != 0) throw new InvalidOperationException(file + " " + args + " failed");
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; it is closed again so the server can bind
            // it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }


        /// The player starts as the host starts it (root HugoApp, the host's scene table), with its server at
        /// backendUrl. What a new process would hold fresh (the network toggles, the funnel's session, the payload
        /// handlers) is set back first.
        public static void StartGame(string persistentPath, string backendUrl)
        {
            // The toggles and session are set back before Host.Start, so the new boot sees none of
            // the last one's state.
            NetworkManager.InternetConnected.SetValue(false);
            NetworkManager.ValidUser.SetValue(false);
            NetworkManager.SessionValid.SetValue(false);
            NetworkManager.Session = NetworkManager.SessionType.None;
            foreach (FieldInfo f in typeof(FunnelAnalyticsManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                (f.GetValue(null) as System.Collections.IDictionary)?.Clear();   // the funnel events sent this session
            foreach (FieldInfo f in typeof(DataManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                (f.GetValue(null) as System.Collections.IDictionary)?.Clear();   // the payload handlers (a start that did not quit)
            Directory.SetCurrentDirectory(Repo);     // where the host looks for the repository when its build is outside it
            Host.Start(persistentPath);
            DataManager.AppConfigModel.DefaultBackendUrl = backendUrl;
        }

        public static bool RunUntil(Func<bool> cond, int maxFrames = 3000) { return EngineHost.RunUntil(cond, maxFrames); }

        /// Runs frames until cond holds, pausing a little between frames (for what another process must print first).
        public static bool WaitFor(Func<bool> cond, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            // Time is measured by the clock, not by frames. The short sleep gives the other
            // process time to print.
            while (!cond())
            {
                // Gives false rather than throwing; callers assert on it.
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }

        public static bool SceneLoaded(string name)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
                if (SceneManager.GetSceneAt(i).name == name) return true;
            return false;
        }

        /// The boot has passed the loading screen: the intro scene waits for Play.
        public static bool AtIntro()
        {
            return SceneLoaded("IntroLoadScene") && !SceneLoaded("AppLoadScene") && FindObject<IntroSceneHandler>() != null;
        }

        /// The dialog is showing (asked of this start's dialog manager: until it wakes, the last start's is still named).
        public static bool Showing(string dialogKey) { return UIDialogManager.Instance != null && UIDialogManager.IsDialogShowing(dialogKey); }

        public static T FindObject<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        public static HugoPlayerModel Player { get { return (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel(); } }

        public static void Quit() { EngineHost.Quit(); }
    }

    /// The game server stand-in (stubs/GameServer) on a loopback port; Log holds the lines it printed.
    sealed class GameServer : IDisposable
    {
        readonly Process _process;
        readonly List<string> _log = new List<string>();
        public readonly string Url;

        public GameServer(int port = 0, bool deprecated = false)
        {
            // Port 0 means a free loopback port.
            Url = "http://127.0.0.1:" + (port == 0 ? TestHost.FreePort() : port);
            var info = new ProcessStartInfo("dotnet", "\"" + TestHost.Built("stubs/GameServer", "GameServer") + "\" --urls " + Url)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            info.Environment["SERVER_DEPRECATED_API_KEY"] = deprecated ? "1" : "0";
            _process = Process.Start(info);
            // Output arrives on other threads; _log is locked here and where Log copies it.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.Add(e.Data); };
            _process.BeginOutputReadLine();
            // stderr is read and dropped so its pipe never fills.
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            var watch = Stopwatch.StartNew();
            // Startup is only ready once the server prints this line. The wait gives up after 20 s
            // or when the process has exited.
            while (!Log.Any(l => l.StartsWith("Game server stand-in on")))
            {
                if (watch.ElapsedMilliseconds > 20000 || _process.HasExited) throw new InvalidOperationException("the game server stand-in did not start");
                System.Threading.Thread.Sleep(50);
            }
        }

        public string[] Log { get { lock (_log) return _log.ToArray(); } }
        public int Count(string part) { return Log.Count(l => l.Contains(part)); }

        public void Dispose()
        {
            // Killed only if still running; the exit wait is bounded to 5 s.
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit(5000);
            _process.Dispose();
        }
    }
}
