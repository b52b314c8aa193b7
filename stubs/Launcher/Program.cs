// The start of SmartTask here: launches SmartTask.Droid through the Android stand-in host (as a
// device launches the app: its [Application], then its MainLauncher activity), prints the screen
// and reads one command a line from standard input (tap N, type N text, back, home, ok, cancel,
// open URI, push KEY=VALUE..., quit; see stubs/Android/Host/Host.cs). A screen that changes by
// itself (a delayed load, a timer) is printed again.
using System;
using System.Threading;
using AndroidHost;

namespace Launcher
{
    public static class Program
    {
        static readonly object _print = new object();
        static string _shown;

        public static int Main(string[] args)
        {
            Host.Launch(typeof(SmartTask.Droid.MainActivity).Assembly);
            show(Host.Screen());

            var watcher = new Thread(watch) { IsBackground = true };
            watcher.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    lock (_print)
                        Console.WriteLine("> " + line);
                var screen = Host.Execute(line);
                show(screen, force: true);
                if (!Host.IsRunning)
                    return 0;
            }
            Host.Shutdown();
            return 0;
        }

        static void show(string screen, bool force = false)
        {
            lock (_print)
            {
                if (!force && screen == _shown)
                    return;
                _shown = screen;
                Console.WriteLine(screen);
            }
        }

        /// <summary>Prints the screen again when it changed without a command.</summary>
        static void watch()
        {
            while (true)
            {
                Thread.Sleep(500);
                try
                {
                    if (Host.IsRunning && Host.WaitIdle())
                        show(Host.Screen());
                }
                catch (Exception)
                {
                    // the app stopped meanwhile
                }
            }
        }
    }
}
