/*
 * Passes a single command-line argument to ARMInstaller's install or uninstall routine; anything
 * else, including zero or several arguments, prints usage and returns 1.
 */
using System;

namespace TSScanUser
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string command = args.Length == 1 ? args[0] : null;
            if (command == "/install")
            {
                ARMInstaller.Install();
            }
            else if (command == "/uninstall")
            {
                ARMInstaller.Uninstall();
            }
            else
            {
                Console.WriteLine("Usage: ARMInstaller.exe /install | /uninstall");
                return 1;
            }
            return 0;
        }
    }
}
