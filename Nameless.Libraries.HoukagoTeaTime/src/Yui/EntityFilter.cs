using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System.Collections.Generic;

namespace Nameless.Libraries.HoukagoTeaTime.Yui
{
    /// <summary>
    /// Builds selection filters by entity type and layer.
    /// </summary>
    public static class EntityFilter
    {
        #region Private Constant Fields
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Yui";
        private const string CLASSNAME = "EntityFilter";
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
        /// Creates a filter for entities of any of the types on any of the layers.
        /// </summary>
        /// <param name="types">The entity types.</param>
        /// <param name="layers">The layer names.</param>
        /// <param name="filter">The filter, null when it can not be created.</param>
        /// <returns>False when either list is empty.</returns>
        public static bool TryFilterCreation(List<EntityType> types, List<string> layers, out SelectionFilter filter)
        {
            filter = null;
            if (types == null || layers == null || types.Count == 0 || layers.Count == 0) return false;

            List<TypedValue> values = new List<TypedValue>();
            values.Add(new TypedValue((int)DxfCode.Operator, "<and"));
            values.Add(new TypedValue((int)DxfCode.Operator, "<or"));
            foreach (EntityType type in types)
                values.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(EntityData.GetEntityType(type)).DxfName));
            values.Add(new TypedValue((int)DxfCode.Operator, "or>"));
            values.Add(new TypedValue((int)DxfCode.Operator, "<or"));
            foreach (string layer in layers)
                values.Add(new TypedValue((int)DxfCode.LayerName, layer));
            values.Add(new TypedValue((int)DxfCode.Operator, "or>"));
            values.Add(new TypedValue((int)DxfCode.Operator, "and>"));
            filter = new SelectionFilter(values.ToArray());
            return true;
        }

        /// <summary>
        /// Creates a filter for entities of type T.
        /// </summary>
        public static SelectionFilter CreateFilter<T>() where T : Entity
        {
            return new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(T)).DxfName) });
        }
        #endregion
    }
}
