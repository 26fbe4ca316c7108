// Stand-in for AutoCAD's API (Autodesk.AutoCAD.Runtime and .Colors): exceptions, command attributes, runtime classes, colours.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus { OK, NullObjectId, WasErased, KeyNotFound, UnknownHandle, FileNotFound, InvalidExtents, InvalidInput, NotImplementedYet }

    public class Exception : System.Exception
    {
        public ErrorStatus ErrorStatus { get; }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoHistory = 8, NoUndoMarker = 16 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        /// <summary>
        /// The flags argument is dropped in this stub, unlike AutoCAD, where the attribute keeps
        /// the command flags.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; }
    }

    public class RXClass
    {
        public string DxfName { get; }
        internal RXClass(string dxfName) { DxfName = dxfName; }
    }

    public abstract class RXObject
    {
        private static readonly Dictionary<Type, string> dxfNames = new Dictionary<Type, string>
        {
            [typeof(DatabaseServices.Polyline)] = "LWPOLYLINE",
            [typeof(DatabaseServices.Line)] = "LINE",
            [typeof(DatabaseServices.Circle)] = "CIRCLE",
            [typeof(DatabaseServices.DBText)] = "TEXT",
            [typeof(DatabaseServices.MText)] = "MTEXT",
            [typeof(DatabaseServices.BlockReference)] = "INSERT",
            [typeof(DatabaseServices.AttributeReference)] = "ATTRIB",
            [typeof(DatabaseServices.Hatch)] = "HATCH",
            [typeof(DatabaseServices.Table)] = "ACAD_TABLE",
            [typeof(DatabaseServices.Region)] = "REGION",
            [typeof(DatabaseServices.Solid3d)] = "3DSOLID",
        };

        /// <summary>
        /// A type not in the table gets its upper-cased .NET type name as DxfName, unlike AutoCAD,
        /// which reports the DXF name registered for the class.
        /// </summary>
        public static RXClass GetClass(Type type) => new RXClass(dxfNames.TryGetValue(type, out string name) ? name : type.Name.ToUpperInvariant());

        public virtual object Clone() => MemberwiseClone();
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195 }

    public class Color
    {
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue, ColorIndex = 256 };

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) =>
            new Color { ColorMethod = colorMethod, ColorIndex = colorIndex };

        public override string ToString() => ColorMethod == ColorMethod.ByColor ? Red + "," + Green + "," + Blue : ColorIndex.ToString();
    }
}
