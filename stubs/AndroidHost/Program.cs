// The text phone: starts the app as Android does (intent extras from --extra key=value), prints
// the screen once things settle and after each command, and reads commands from standard input,
// one a line, until quit or the end of the input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Acr.UserDialogs;
using Android.App;

namespace AndroidHost
{
    /// <summary>The host's entry point.</summary>
    static class Program
    {
        public static int Main(string[] args)
        {
            var extras = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--extra" && i + 1 < args.Length)
                {
                    var pair = args[++i];
                    var equals = pair.IndexOf('=');
                    if (equals > 0)
                        extras[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
                else
                {
                    Console.Error.WriteLine("usage: AndroidHost [--extra key=value]...  (commands on standard input)");
                    return 2;
                }
            }

            var phone = Phone.Start(extras);
            Console.WriteLine(Settle(phone));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try
                {
                    phone.Do(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                Console.WriteLine(Settle(phone));
            }
            phone.Quit();
            return 0;
        }

        /// <summary>Waits until the main thread is idle, no loading overlay is up and the screen has
        /// not changed for 700 ms (at most 20 s), and returns that screen.</summary>
        static string Settle(Phone phone)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            var screen = phone.Screen();
            while (total.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(100);
                var now = phone.Screen();
                if (now != screen || AndroidSystem.IsBusy || DialogStandIn.LoadingText != null)
                {
                    screen = now;
                    quiet.Restart();
                }
                else if (quiet.ElapsedMilliseconds >= 700)
                    break;
            }
            return screen;
        }
    }
}
