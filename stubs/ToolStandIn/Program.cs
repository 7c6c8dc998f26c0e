// Stand-in for the tool program that FileMenu's items start, which is not here. With no arguments
// it places a copy of itself where the extension looks for the tool, as installing the tool beside
// the extension would. Started with arguments, it prints a line with its own path and the
// arguments, appends that line to a log beside itself (its own path + ".log"), and exits.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using FileMenu;
using Strings;

namespace ToolStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string self = Assembly.GetExecutingAssembly().Location;
            if (args.Length == 0)
            {
                Install(self);
                return;
            }
            string line = self + " " + string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(self + ".log", line + Environment.NewLine);
        }

        // Kept out of Main, so that only this loads FileMenu.dll: when the extension starts the
        // copy, Mono's loader reads no folder in its backslash-joined path and finds no FileMenu.dll.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Install(string self)
        {
            File.Copy(self, FileMenuExtension.InstallDirectory + StringTable.LoadString16(), true);
        }
    }
}
