// Stand-in for AutoCAD Map 3D's API (Autodesk.Gis.Map): object data tables and records kept in the drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;

namespace Autodesk.Gis.Map.Constants
{
    public enum DataType { UnknownType = 0, Integer = 1, Real = 2, Character = 3, Point = 4 }
    public enum OpenMode { OpenForRead = 0, OpenForWrite = 1 }
}

namespace Autodesk.Gis.Map
{
    public class HostMapApplicationServices
    {
        public static HostMapApplicationServices Application { get; } = new HostMapApplicationServices();
        public ProjectCollection Projects { get; } = new ProjectCollection();
    }

    public class ProjectCollection
    {
        public ProjectModel GetProject(Document document) => new ProjectModel(document.Database.ObjectData);
    }
}

namespace Autodesk.Gis.Map.Project
{
    public class ProjectModel
    {
        public Tables ODTables { get; }
        internal ProjectModel(Tables tables) { ODTables = tables; }
    }
}

namespace Autodesk.Gis.Map.ObjectData
{
    public class FieldDefinition
    {
        public string Name { get; }
        public DataType Type { get; }
        internal FieldDefinition(string name, DataType type) { Name = name; Type = type; }
    }

    public class FieldDefinitions : List<FieldDefinition> { }

    public class MapValue
    {
        internal object value;
        public DataType Type { get; }
        internal MapValue(DataType type, object value) { Type = type; this.value = value; }
        public int Int32Value => Convert.ToInt32(value);
        public string StrValue => Convert.ToString(value);
        public double DoubleValue => Convert.ToDouble(value);
        public Point3d Point => value is Point3d p ? p : new Point3d();
        public MapValue Assign(int v) { value = v; return this; }
        public MapValue Assign(string v) { value = v; return this; }
        public MapValue Assign(double v) { value = v; return this; }
    }

    /// <summary>One table's record on one entity; a copy until Records.UpdateRecord stores it.</summary>
    public class Record
    {
        internal readonly Table table;
        internal readonly long handle;
        internal readonly int index;
        private readonly MapValue[] values;
        internal Record(Table table, long handle, int index, object[] stored)
        {
            this.table = table; this.handle = handle; this.index = index;
            values = stored.Select((v, i) => new MapValue(table.FieldDefinitions[i].Type, v)).ToArray();
        }
        public int Count => values.Length;
        public MapValue this[int index] => values[index];
        internal object[] Values => values.Select(v => v.value).ToArray();
    }

    public class Records : IEnumerable<Record>, IDisposable
    {
        private readonly List<Record> records;
        internal Records(List<Record> records) { this.records = records; }
        public int Count => records.Count;
        public void UpdateRecord(Record record) => record.table.records[record.handle][record.index] = record.Values;
        public IEnumerator<Record> GetEnumerator() => records.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class Table
    {
        /// <summary>The records of each entity, by handle.</summary>
        internal readonly Dictionary<long, List<object[]>> records = new Dictionary<long, List<object[]>>();
        public string Name { get; }
        public FieldDefinitions FieldDefinitions { get; } = new FieldDefinitions();
        internal Table(string name) { Name = name; }

        /// <summary>
        /// bufferSize, mode and openErasedRecords are ignored here, so records opened for read can
        /// still be stored through UpdateRecord, whereas Map 3D uses the mode to decide whether
        /// records may be written.
        /// </summary>
        public Records GetObjectTableRecords(uint bufferSize, ObjectId id, Constants.OpenMode mode, bool openErasedRecords) =>
            new Records(records.TryGetValue(id.Handle.Value, out var list) ? list.Select((v, i) => new Record(this, id.Handle.Value, i, v)).ToList() : new List<Record>());

        internal void Attach(long handle, object[] values)
        {
            if (!records.ContainsKey(handle)) records[handle] = new List<object[]>();
            records[handle].Add(values);
        }
    }

    /// <summary>The object data tables of one drawing.</summary>
    public class Tables
    {
        internal readonly List<Table> tables = new List<Table>();

        public StringCollection GetTableNames()
        {
            var names = new StringCollection();
            names.AddRange(tables.Select(t => t.Name).ToArray());
            return names;
        }

        public bool IsTableDefined(string name) => tables.Any(t => t.Name == name);

        /// <summary>
        /// A name with no table makes LINQ's First throw InvalidOperationException here, rather
        /// than Map 3D's own exception type.
        /// </summary>
        public Table this[string name] => tables.First(t => t.Name == name);

        public Records GetObjectRecords(uint bufferSize, ObjectId id, Constants.OpenMode mode, bool openErasedRecords) =>
            new Records(tables.SelectMany(t => t.GetObjectTableRecords(bufferSize, id, mode, openErasedRecords)).ToList());

        internal Table Define(string name, IEnumerable<FieldDefinition> fields)
        {
            var table = new Table(name);
            table.FieldDefinitions.AddRange(fields);
            tables.Add(table);
            return table;
        }

        internal static FieldDefinition Field(string name, string type) =>
            new FieldDefinition(name, type == "INT" ? DataType.Integer : type == "REAL" ? DataType.Real : type == "POINT" ? DataType.Point : DataType.Character);
    }
}
