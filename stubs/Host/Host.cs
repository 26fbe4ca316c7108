// Stand-in for AutoCAD's host program: a console host that opens a drawing, loads plug-ins as NETLOAD does,
// runs the command line from standard input and writes the drawing when the input ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: host <drawing in> <drawing out> <plug-in dll>... < commands");
                return 2;
            }
            Run(args, Console.In);
            return 0;
        }

        private static Document doc;
        private static Dictionary<string, MethodInfo> commands;
        private static Dictionary<Type, object> instances;

        /// <summary>Runs a session: args are the drawing in, the drawing out and the plug-ins; input is the command line.</summary>
        public static void Run(string[] args, TextReader input)
        {
            Open(args[0]);
            Load(args.Skip(2));
            Execute(input);
            doc.Database.SaveAs(args[1], DwgVersion.Current);
        }

        /// <summary>Opens a drawing as the active document, with no command class instance yet.</summary>
        public static Document Open(string drawing)
        {
            doc = Application.DocumentManager.Open(drawing);
            commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            instances = new Dictionary<Type, object>();
            return doc;
        }

        /// <summary>Loads plug-in assemblies as NETLOAD does: every [CommandMethod] method becomes a command.</summary>
        public static void Load(IEnumerable<string> dlls)
        {
            foreach (string dll in dlls)
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                    foreach (MethodInfo method in type.GetMethods())
                        foreach (CommandMethodAttribute attribute in method.GetCustomAttributes<CommandMethodAttribute>())
                            commands[attribute.GlobalName] = method;
        }

        /// <summary>The document's one instance of a command class.</summary>
        public static object Instance(Type type)
        {
            if (!instances.TryGetValue(type, out object target)) instances[type] = target = Activator.CreateInstance(type);
            return target;
        }

        /// <summary>Runs what is queued, then the command line, until the input ends.</summary>
        public static void Execute(TextReader input)
        {
            var commandLine = new CommandLine(input);
            Editor.Input = commandLine;
            var views = new Stack<ViewTableRecord>();
            while (doc.Pending.Count > 0) commandLine.Queue(doc.Pending.Dequeue());

            string line;
            while ((line = commandLine.ReadLine()) != null)
            {
                string name = line.Trim().TrimStart('_');
                if (name.Length == 0) continue;
                Console.WriteLine("\nCommand: " + name);
                try
                {
                    if (name.Equals("ZOOM", StringComparison.OrdinalIgnoreCase)) Zoom(doc, commandLine, views);
                    else if (name.Equals("REGEN", StringComparison.OrdinalIgnoreCase)) doc.Editor.Regen();
                    else if (name.Equals("-BOUNDARY", StringComparison.OrdinalIgnoreCase)) Boundary(doc);
                    else if (commands.TryGetValue(name, out MethodInfo method))
                        method.Invoke(method.IsStatic ? null : Instance(method.DeclaringType), null);
                    else
                    {
                        Console.WriteLine("Unknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.");
                        continue;
                    }
                }
                catch (System.Exception ex)
                {
                    System.Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Console.WriteLine("\n" + cause.GetType().FullName + ": " + cause.Message);
                }
                doc.OnCommandEnded(name.ToUpperInvariant());
                while (doc.Pending.Count > 0) commandLine.Queue(doc.Pending.Dequeue());
            }
        }

        /// <summary>ZOOM: E shows the extents of the visible objects, P the previous view.</summary>
        private static void Zoom(Document doc, CommandLine commandLine, Stack<ViewTableRecord> views)
        {
            Editor ed = doc.Editor;
            ed.WriteMessage("\nSpecify corner of window, enter a scale factor (nX or nXP), or [All/Center/Dynamic/Extents/Previous/Scale/Window/Object] <real time>: ");
            string option = (commandLine.ReadLine() ?? "").Trim().ToUpperInvariant();
            if (option.StartsWith("P"))
            {
                if (views.Count > 0) ed.SetCurrentView(views.Pop());
                return;
            }
            if (!option.StartsWith("E")) return;
            PromptSelectionResult all = ed.SelectAll(null);
            if (all.Status != PromptStatus.OK) return;
            Extents3d extents = new Extents3d();
            bool first = true;
            foreach (ObjectId id in all.Value.GetObjectIds())
            {
                Extents3d e = ((Entity)id.GetObject(OpenMode.ForRead)).GeometricExtents;
                if (first) extents = e; else extents.AddExtents(e);
                first = false;
            }
            views.Push(ed.GetCurrentView());
            ViewTableRecord view = ed.GetCurrentView();
            view.CenterPoint = new Point2d((extents.MinPoint.X + extents.MaxPoint.X) / 2, (extents.MinPoint.Y + extents.MaxPoint.Y) / 2);
            view.Width = extents.MaxPoint.X - extents.MinPoint.X;
            view.Height = extents.MaxPoint.Y - extents.MinPoint.Y;
            ed.SetCurrentView(view);
        }

        /// <summary>-BOUNDARY: each internal point given traces the boundary there and adds it to the drawing, until Enter.</summary>
        private static void Boundary(Document doc)
        {
            PromptPointResult point;
            while ((point = doc.Editor.GetPoint("Pick internal point or [Advanced options]:")).Status == PromptStatus.OK)
            {
                DBObjectCollection found = doc.Editor.TraceBoundary(point.Value, false);
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (DBObject obj in found)
                    {
                        space.AppendEntity((Entity)obj);
                        tr.AddNewlyCreatedDBObject(obj, true);
                    }
                    tr.Commit();
                }
                doc.Editor.WriteMessage(found.Count + " loop(s) extracted.");
            }
        }
    }

    /// <summary>The command line: text that SendStringToExecute queued comes first, then the input.</summary>
    internal class CommandLine : TextReader
    {
        private readonly TextReader input;
        private readonly Queue<string> queued = new Queue<string>();

        internal CommandLine(TextReader input) { this.input = input; }

        /// <summary>Splits queued text at "\r" (Enter) and at the space that ends its command name.</summary>
        internal void Queue(string text)
        {
            List<string> pieces = text.Split('\r').ToList();
            if (text.EndsWith("\r")) pieces.RemoveAt(pieces.Count - 1);
            int space = pieces[0].IndexOf(' ');
            if (space >= 0)
            {
                string rest = pieces[0].Substring(space + 1);
                pieces[0] = pieces[0].Substring(0, space);
                if (rest.Length > 0) pieces.Insert(1, rest);
            }
            foreach (string piece in pieces) queued.Enqueue(piece);
        }

        public override string ReadLine() => queued.Count > 0 ? queued.Dequeue() : input.ReadLine();
    }
}
