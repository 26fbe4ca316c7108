using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANTANIA.Tests
{
    /// <summary>Opens test drawings in the stand-in and runs command lines through its host.</summary>
    internal static class Cad
    {
        internal static string Drawing(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drawings", name);

        internal static string PlugIn => typeof(LanvoTro.LANTANIA.Commands).Assembly.Location;

        /// <summary>Opens a drawing, with its command line answered from input.</summary>
        internal static Document Open(string name, string input = "")
        {
            Document doc = Program.Open(Drawing(name));
            Autodesk.AutoCAD.EditorInput.Editor.Input = new StringReader(input);
            return doc;
        }

        /// <summary>Runs a command file through the host; gives what it printed, and the drawing written in out.</summary>
        internal static string Run(string name, string commands, out string[] drawing)
        {
            string output = Path.GetTempFileName();
            string printed = Printed(() => Program.Run(new[] { Drawing(name), output, PlugIn }, new StringReader(commands)));
            drawing = File.ReadAllLines(output);
            return printed;
        }

        /// <summary>What an action prints on the command line.</summary>
        internal static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(console); }
            return writer.ToString();
        }

        /// <summary>The line of the drawing that starts with the given words.</summary>
        internal static string Line(string[] drawing, string start) => drawing.SingleOrDefault(l => l.StartsWith(start + " ") || l == start);
    }
}
