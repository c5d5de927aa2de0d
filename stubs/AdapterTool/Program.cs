// Stand-in for the TAP driver tools (tbcli and ncpa) that AdapterInstallForm runs. It installs no
// driver: the adapters are lines "name<TAB>status" in adapters.state beside it.
//   install ...      creates the adapters that are missing, each Up; existing ones keep their status
//   listtaps         prints one line per adapter with its name and status (nothing without a state file)
//   enable <name>    marks that adapter Up
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AdapterTool
{
    static class Program
    {
        static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adapters.state");
        static readonly string[] Adapters = { "RenmeLinTap-tun", "RenmeLinTap-tap", "RenmeLinTap-tapnew" };

        static int Main(string[] args)
        {
            List<string[]> state = File.Exists(StateFile)
                ? File.ReadAllLines(StateFile).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList()
                : new List<string[]>();
            string command = args.Length > 0 ? args[0] : "";
            if (command == "install")
            {
                foreach (string name in Adapters.Where(n => !state.Any(a => a[0] == n)))
                {
                    state.Add(new[] { name, "Up" });
                }
            }
            else if (command == "listtaps")
            {
                foreach (string[] adapter in state)
                {
                    Console.WriteLine(adapter[0] + "\t" + adapter[1]);
                }
                return 0;
            }
            else if (command == "enable" && args.Length > 1)
            {
                foreach (string[] adapter in state.Where(a => a[0] == args[1]))
                {
                    adapter[1] = "Up";
                }
            }
            else
            {
                Console.Error.WriteLine("usage: install ... | listtaps | enable <name>");
                return 1;
            }
            File.WriteAllLines(StateFile, state.Select(a => a[0] + "\t" + a[1]));
            return 0;
        }
    }
}
