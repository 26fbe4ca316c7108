/*
 * Describes an AutoCAD entity, or just an entity type, for display. Either constructor records a
 * dotted type name, the entity (null when built from a Type) and its runtime type, then finds that
 * type's position in classTypes. That position indexes the parallel entityNames array for a
 * readable name and is cast to EntityType. The dotted name is split at its last '.' into Namespace
 * and ClassName. ToString joins these, plus the handle and ObjectId when an entity is present,
 * into a multi-line description.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
namespace Nameless.Libraries.HoukagoTeaTime.Mio.Structures
{
    public class EntityData : IFormattable
    {
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string _ClassName = "EntityData";
        private const string _Version = "1.1.0";
        #region Fields
        private string drawableName;
        
        /// <summary>
        /// Null when the instance was built from a Type; HandleValue and ToString check this before
        /// touching the entity.
        /// </summary>
        private Entity _ent;
        private NamelessDefinition _classDefinition;

        private Type eType;
        /// <summary>
        /// Position of eType in classTypes, 0 when the type is not listed; the same value indexes
        /// entityNames.
        /// </summary>
        private int entIndex;
        #endregion Fields
        #region Properties
        public NamelessDefinition ClassDefinition
        {
            get
            {
                return _classDefinition;
            }
        }
        /// <summary>
        /// Get Type of the current data.
        /// </summary>
        /// <example>
        /// if instance of EntityData is a Polyline, then the name will be _AutoCAD.DatabaseServices.Polyline_.
        /// </example>
        /// <remarks>
        /// <para>The string will contains information before the last '.'.</para>
        /// <para> For example, _System.Math_, _AutoCAD.DatabaseServices.DBPoint, _Nameless.Libraries.Yggdrasil.Lilith.Concepts.Race_</para>
        /// </remarks>
        public string Namespace
        {
            get
            {
                // Everything before the last '.', e.g.
                // "Autodesk.AutoCAD.DatabaseServices.Polyline" gives
                // "Autodesk.AutoCAD.DatabaseServices". The name must contain a '.', because
                // otherwise LastIndexOf returns -1 and Substring(0, -1) throws
                // ArgumentOutOfRangeException.
                return (drawableName.Substring(0, drawableName.LastIndexOf('.')));
            }
        }
        /// <summary>
        /// Get Name of the class component.
        /// </summary>
        /// <example>
        /// Based on example section for Namespace property, ClassName will return _Polyline_, _Math_, _DBPoint_, _Race_
        /// </example>
        public string ClassName
        {
            get
            {
                // Everything after the last '.', e.g. "Polyline"; with no '.' the start index
                // becomes 0 and the whole name is returned.
                return (drawableName.Substring(1 + drawableName.LastIndexOf('.')));
            }
        }
        /// <summary>
        /// Get Handle of current data if applicable
        /// </summary>

        public Int64 HandleValue 
        {
            get
            {
                // -1 marks instances built from a Type, which have no entity and so no handle.
                if (_ent == null)
                    return -1;
                return _ent.Handle.Value;
            }
        }
        public Type Ent_Type
        {
            get
            {
                return eType;
            }
        }
        public EntityType EnityEnumerator
        {
            get
            {
                // The classTypes index is cast straight to EntityType, so the result lines up only
                // when EntityType numbers its members in the same order.
                return (EntityType)entIndex;
            }
        }
        public string Name
        {
            get
            {
                // For example, a Polyline has index 10 and gets the name "Polyline".
                return entityNames[entIndex];
            }
        }
        #endregion Properties
        #region Helpers


        public static Type GetEntityType(EntityType type)
        {
            var index = (int)type;
            // Only the upper bound is checked: indices at or beyond the 49-entry table map to
            // Nothingness, while a negative value makes the array access throw.
            if (index < classTypes.Length)
                return classTypes[index];
            else
                return typeof(Nothingness);
        }
        #endregion
        /// <summary>
        /// Position i names the type at classTypes[i]; both arrays hold 49 entries and must keep
        /// the same length and order when either is edited.
        /// </summary>
        private string[] entityNames = new string[]
        {
                "Unknown",
                "Insert",
                "Insert Array",
                "Table",
                "Body",
                "Curves",
                "Arc",
                "Circle",
                "Ellipse",
                "Leader",
                "Polyline",
                "Polyline 2D",
                "Polyline 3D",
                "Ray",
                "Spline",
                "X-Line",
                "Line",
                "Point",
                "Text",
                "Attribute",
                "Attribute Definition",
                "Dimension",
                "Aligned Dimension",
                "Arc Length Dimension",
                "Diameter Dimension",
                "Angular Dimension 2Pts",
                "Angular Dimension 3Pts",
                "Radius Dimension",
                "Jogged Radius Dimension",
                "Rotated Dimension",
                "Face",
                "Hatch",
                "Image",
                "Raster Image",
                "Multi-leader",
                "Multi-line",
                "Multi-Text",
                "Poly Face Mesh",
                "Polygon Mesh",
                "Region",
                "Section",
                "Shape",
                "Solid 2D",
                "Solid 3D",
                "Sub D Mesh",
                "Surface",
                "Lofted Surface",
                "Plane Surface",
                "Swept Surface"

        };
        public EntityData(Entity ent)
        {
            _classDefinition = new NamelessDefinition(_Namespace,_ClassName,_Version);
            _classDefinition.SetMethodName("EntityData::Constructor");
            // The dotted name comes from the Drawable's string form, and that string is what
            // Namespace and ClassName split.
            drawableName = ent.Drawable.ToString();
            _ent = ent;
            eType = ent.GetType();
            // Runs last because GetEntityIndex reads eType through Ent_Type.
            entIndex = GetEntityIndex();
        }
        public EntityData(Type entType)
        {
            _classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            _classDefinition.SetMethodName("EntityData::Constructor");
            // FullName includes the namespace, so Namespace and ClassName can split it at the last
            // '.'.
            drawableName = entType.FullName;
            _ent = null;
            eType = entType;
            entIndex = GetEntityIndex();
        }
        
        private int GetEntityIndex()
        {
            int tmpCounter = 0;
            for (int i=0; i < classTypes.Length;i++)
            {
                // The match is exact type equality, not inheritance. An Arc matches index 6 rather
                // than Curve at index 5, and a type derived from a listed class but not listed
                // itself falls back to 0, "Unknown".
                if (Ent_Type == classTypes[i])
                {
                    tmpCounter = i;
                    break;
                }
            }
            return tmpCounter;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Entity Description");
            sb.Append("\n");
            sb.Append("Namespace:\t\t");
            sb.Append(Namespace);
            sb.Append("\n");
            sb.Append("ClassName:\t\t");
            sb.Append(ClassName);
            sb.Append("\n");
            sb.Append("Known As:\t\t");
            sb.Append(Name);
            // The handle and ObjectId lines appear only for instances built from an entity.
            if (_ent != null)
            {
                sb.Append("\n");
                sb.Append("HandleValue:\t\t");
                // Prints the numeric handle followed by the Handle's own string form in
                // parentheses.
                sb.Append(HandleValue.ToString() + "(" + _ent.Handle.ToString() + ")");
                sb.Append("\n");
                sb.Append("Current ObjectId:\t\t");
                sb.Append(_ent.ObjectId.ToString());
            }
            return sb.ToString();
        }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format and provider are ignored; the result is the same text as ToString().
            return
                this.ToString();
        }

        /// <summary>
        /// Static, so it is initialised before any constructor calls GetEntityIndex; entry 0,
        /// Nothingness, is the default for unlisted types and is paired with "Unknown".
        /// </summary>
        private static Type[] classTypes = new Type[]
        {
            typeof(Nothingness),
            typeof(BlockReference),
            typeof(MInsertBlock),
            typeof(Table),
            typeof(Body),
            typeof(Curve),
            typeof(Arc),
            typeof(Circle),
            typeof(Ellipse),
            typeof(Leader),
            typeof(Polyline),
            typeof(Polyline2d),
            typeof(Polyline3d),
            typeof(Ray),
            typeof(Spline),
            typeof(Xline),
            typeof(Line),
            typeof(DBPoint),
            typeof(DBText),
            typeof(AttributeReference),
            typeof(AttributeDefinition),
            typeof(Dimension),
            typeof(AlignedDimension),
            typeof(ArcDimension),
            typeof(DiametricDimension),
            typeof(LineAngularDimension2),
            typeof(Point3AngularDimension),
            typeof(RadialDimension),
            typeof(RadialDimensionLarge),
            typeof(RotatedDimension),
            typeof(Face),
            typeof(Hatch),
            typeof(Image),
            typeof(RasterImage),
            typeof(MLeader),
            typeof(Mline),
            typeof(MText),
            typeof(PolyFaceMesh),
            typeof(PolygonMesh),
            typeof(Region),
            typeof(Section),
            typeof(Shape),
            typeof(Solid),
            typeof(Solid3d),
            typeof(SubDMesh),
            typeof(Surface),
            typeof(LoftedSurface),
            typeof(PlaneSurface),
            typeof(SweptSurface)
        };
        

    }
}
