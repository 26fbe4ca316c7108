// Stand-in for AutoCAD's API (Autodesk.AutoCAD.ApplicationServices): the application, its documents and their command line.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// The alert text is written to the console in this stub; AutoCAD shows it in a modal alert
        /// dialog.
        /// </summary>
        public static void ShowAlertDialog(string message) => Console.WriteLine(message);

        public static object GetSystemVariable(string name) =>
            DocumentManager.MdiActiveDocument.SystemVariables.TryGetValue(name.ToUpperInvariant(), out object value) ? value : null;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }

        /// <summary>Opens a drawing file as the active document.</summary>
        public Document Open(string fileName)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, true, null);
            MdiActiveDocument = new Document(db, fileName);
            return MdiActiveDocument;
        }
    }

    public class CommandEventArgs : EventArgs
    {
        public string GlobalCommandName { get; }
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class Document
    {
        internal readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>();

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }

        /// <summary>Command-line text that SendStringToExecute queued, run by the host after the running command.</summary>
        public Queue<string> Pending { get; } = new Queue<string>();

        public event CommandEventHandler CommandEnded;

        public Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        /// <summary>
        /// The command is only queued, and the activate, wrapUpInactiveDoc and echoCommand
        /// arguments are ignored in this stub; in AutoCAD they control activating the document and
        /// echoing the command.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Pending.Enqueue(command);

        /// <summary>Raised by the host after each command.</summary>
        public void OnCommandEnded(string globalCommandName) => CommandEnded?.Invoke(this, new CommandEventArgs(globalCommandName));
    }
}
