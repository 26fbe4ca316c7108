using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Yui.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System.Collections.Generic;
using System.Linq;

namespace Nameless.Libraries.HoukagoTeaTime.Yui
{
    /// <summary>
    /// Asks the user for entities and points, and selects entities by polygon and window.
    /// Every method returns true only when its prompt ends OK and gives at least one object.
    /// </summary>
    public static class Selector
    {
        #region Private Constant Fields
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Yui";
        private const string CLASSNAME = "Selector";
        private const string VERSION = "1.0.0";
        #endregion

        #region Public Properties
        public static NamelessDefinition ClassDefinition
        {
            get { return new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION); }
        }
        #endregion

        #region Private Properties
        private static Editor Ed
        {
            get { return Application.DocumentManager.MdiActiveDocument.Editor; }
        }
        #endregion

        #region Prompts
        /// <summary>
        /// Asks the user to pick one entity of type T.
        /// </summary>
        public static bool Entity<T>(string message, out T entity) where T : Entity
        {
            entity = null;
            PromptEntityResult res = Ed.GetEntity(message);
            if (res.Status == PromptStatus.OK)
                entity = Mio.Summoner.Entity(res.ObjectId) as T;
            return entity != null;
        }

        /// <summary>
        /// Asks the user for a selection of type-T entities on a layer ("" means any layer).
        /// </summary>
        public static bool Entities<T>(string message, string layerName, SelectionType selType, out List<T> entities) where T : Entity
        {
            List<TypedValue> values = new List<TypedValue>(EntityFilter.CreateFilter<T>().GetFilter());
            if (layerName != "") values.Add(new TypedValue((int)DxfCode.LayerName, layerName));
            SelectionFilter filter = new SelectionFilter(values.ToArray());

            PromptSelectionResult res;
            switch (selType)
            {
                case SelectionType.OnScreen:
                    res = Ed.GetSelection(new PromptSelectionOptions { MessageForAdding = message }, filter);
                    break;
                case SelectionType.All:
                    res = Ed.SelectAll(filter);
                    break;
                default:
                    throw new GuitaException(Tools.FormatException(Errors.SelectionTypeNotSupported, selType.ToString()));
            }
            entities = ToEntities(res).OfType<T>().ToList();
            return entities.Count > 0;
        }

        /// <summary>
        /// Takes every entity that passes the filter, without prompting.
        /// </summary>
        public static bool Entities(SelectionFilter filter, out List<Entity> entities)
        {
            entities = ToEntities(Ed.SelectAll(filter));
            return entities.Count > 0;
        }

        /// <summary>
        /// Asks the user for a selection of the entities that pass the filter.
        /// </summary>
        public static bool Entities(string message, SelectionFilter filter, out List<Entity> entities)
        {
            entities = ToEntities(Ed.GetSelection(new PromptSelectionOptions { MessageForAdding = message }, filter));
            return entities.Count > 0;
        }

        /// <summary>
        /// Asks the user for a point.
        /// </summary>
        public static bool Point(string message, out Point3d point, bool allowNone)
        {
            PromptPointResult res = Ed.GetPoint(new PromptPointOptions(message) { AllowNone = allowNone });
            point = res.Value;
            return res.Status == PromptStatus.OK;
        }

        /// <summary>
        /// Asks the user for points until Enter.
        /// </summary>
        public static bool Points(string message, out Point3dCollection points, bool allowNone)
        {
            points = new Point3dCollection();
            PromptPointResult res = Ed.GetPoint(new PromptPointOptions(message) { AllowNone = allowNone });
            while (res.Status == PromptStatus.OK)
            {
                points.Add(res.Value);
                res = Ed.GetPoint(new PromptPointOptions(Notices.NextPoint) { AllowNone = true });
            }
            return points.Count > 0;
        }
        #endregion

        #region Selections by polygon and window
        /// <summary>
        /// Selects the type-T entities inside or crossing the polygon.
        /// </summary>
        public static bool SelectByCrossingPolygon<T>(Point3dCollection points, out ObjectIdCollection ids, out PromptSelectionResult result) where T : Entity
        {
            return SelectByCrossingPolygon(points, EntityFilter.CreateFilter<T>(), out ids, out result);
        }

        /// <summary>
        /// Selects the entities that pass the filter, inside or crossing the polygon.
        /// </summary>
        public static bool SelectByCrossingPolygon(Point3dCollection points, SelectionFilter filter, out ObjectIdCollection ids, out PromptSelectionResult result)
        {
            result = Ed.SelectCrossingPolygon(points, filter);
            return ToIds(result, out ids);
        }

        /// <summary>
        /// Selects the entities that pass the filter, wholly inside the polygon.
        /// </summary>
        public static bool SelectByWindowPolygon(Point3dCollection points, SelectionFilter filter, out ObjectIdCollection ids, out PromptSelectionResult result)
        {
            result = Ed.SelectWindowPolygon(points, filter);
            return ToIds(result, out ids);
        }

        /// <summary>
        /// Selects the entities that pass the filter, wholly inside the polygon.
        /// </summary>
        public static bool SelectByWindowPolygon(Point3dCollection points, SelectionFilter filter, out ObjectIdCollection ids)
        {
            return SelectByWindowPolygon(points, filter, out ids, out PromptSelectionResult result);
        }

        /// <summary>
        /// Selects the entities that pass the filter, inside or crossing the window.
        /// </summary>
        public static bool SelectByCrossingWindow(Point3d min, Point3d max, SelectionFilter filter, out ObjectIdCollection ids)
        {
            return ToIds(Ed.SelectCrossingWindow(min, max, filter), out ids);
        }
        #endregion

        #region Private Methods
        private static bool ToIds(PromptSelectionResult result, out ObjectIdCollection ids)
        {
            ids = result.Status == PromptStatus.OK ? new ObjectIdCollection(result.Value.GetObjectIds()) : new ObjectIdCollection();
            return ids.Count > 0;
        }

        private static List<Entity> ToEntities(PromptSelectionResult result)
        {
            ToIds(result, out ObjectIdCollection ids);
            return ids.Cast<ObjectId>().Select(id => Mio.Summoner.Entity(id)).ToList();
        }
        #endregion
    }
}
