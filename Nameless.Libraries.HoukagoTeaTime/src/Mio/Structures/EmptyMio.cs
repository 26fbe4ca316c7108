/*
 * Gives transaction callbacks that produce nothing a result type; callbacks here and in
 * EntityUpdater return a new, field-less instance of it.
 */
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
namespace Nameless.Libraries.HoukagoTeaTime.Mio.Structures
{
    public class EmptyMio
    {
        #region Constructors
        public EmptyMio()
        {
        }
        #endregion
    }
}
