using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Yui.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System;

namespace Nameless.Libraries.HoukagoTeaTime.Yui
{
    /// <summary>
    /// Moves the view of the active document.
    /// </summary>
    public static class Zoom
    {
        #region Private Constant Fields
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Yui";
        private const string CLASSNAME = "Zoom";
        private const string VERSION = "1.0.0";
        #endregion

        #region Public Properties
        public static NamelessDefinition ClassDefinition
        {
            get { return new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Centres the view on the window, its width and height times the factor.
        /// </summary>
        /// <param name="window">The window to show.</param>
        /// <param name="factor">How many times the window's size the view is.</param>
        public static void ByWindow(ZoomWindow window, double factor)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ViewTableRecord view = ed.GetCurrentView();
            view.CenterPoint = new Point2d((window.Min.X + window.Max.X) / 2.0, (window.Min.Y + window.Max.Y) / 2.0);
            view.Width = Math.Abs(window.Max.X - window.Min.X) * factor;
            view.Height = Math.Abs(window.Max.Y - window.Min.Y) * factor;
            ed.SetCurrentView(view);
        }
        #endregion
    }
}
