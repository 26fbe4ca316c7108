// Stand-in for AutoCAD's API (Autodesk.AutoCAD.DatabaseServices): the drawing database, its symbol tables, dictionaries and XRecords.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion { Current }

    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly Autodesk.Gis.Map.ObjectData.Tables ObjectData = new Autodesk.Gis.Map.ObjectData.Tables();
        private long nextHandle = 1;

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId CurrentSpaceId { get; }
        /// <summary>
        /// Always the null id in this stub, unlike AutoCAD, which returns the drawing's current
        /// table style.
        /// </summary>
        public ObjectId Tablestyle => ObjectId.Null;
        public ObjectId Clayer { get; set; }

        /// <summary>
        /// Both arguments are ignored, so even a database built for ReadDwgFile starts with model
        /// space and layer "0", unlike AutoCAD, where buildDefaultDrawing false gives an empty
        /// database.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            BlockTableId = Add(new BlockTable(), ObjectId.Null);
            LayerTableId = Add(new LayerTable(), ObjectId.Null);
            RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            CurrentSpaceId = ((BlockTable)objects[BlockTableId.handle]).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Clayer = ((LayerTable)objects[LayerTableId.handle]).Add(new LayerTableRecord { Name = "0" });
        }

        internal ObjectId Add(DBObject obj, ObjectId owner)
        {
            obj.db = this;
            obj.handle = nextHandle++;
            obj.OwnerId = owner;
            objects[obj.handle] = obj;
            return obj.ObjectId;
        }

        /// <summary>Keeps a handle of a drawing file for its object; a handle already in use is refused.</summary>
        internal void Reserve(long handle)
        {
            if (objects.ContainsKey(handle)) throw new System.IO.InvalidDataException("Handle in use: " + handle.ToString("X"));
            nextHandle = Math.Max(nextHandle, handle + 1);
        }

        /// <summary>Adds an object under a handle read from a drawing file.</summary>
        internal ObjectId Add(DBObject obj, ObjectId owner, long handle)
        {
            obj.db = this;
            obj.handle = handle;
            obj.OwnerId = owner;
            objects[handle] = obj;
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj) => objects.Remove(obj.handle);

        internal T Get<T>(ObjectId id) where T : DBObject => (T)objects[id.handle];

        /// <summary>
        /// createIfNotFound and identifier are ignored, so an unknown handle always throws
        /// UnknownHandle, unlike AutoCAD, which creates an id for the handle when createIfNotFound
        /// is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (!objects.ContainsKey(objHandle.Value)) throw new Runtime.Exception(Runtime.ErrorStatus.UnknownHandle);
            return new ObjectId(this, objHandle.Value);
        }

        /// <summary>
        /// Only the file name is used; mode, allowCPConversion and password are ignored.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            if (!System.IO.File.Exists(fileName)) throw new Runtime.Exception(Runtime.ErrorStatus.FileNotFound);
            DrawingFile.Read(this, fileName);
        }

        /// <summary>
        /// The version argument is ignored, and DwgVersion offers only Current.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version) => DrawingFile.Write(this, fileName);

        /// <summary>Makes a block definition named blockName of the source drawing's model space.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var block = new BlockTableRecord { Name = blockName };
            ObjectId id = Get<BlockTable>(BlockTableId).Add(block);
            foreach (ObjectId entId in dataBase.Get<BlockTableRecord>(dataBase.CurrentSpaceId))
            {
                Entity copy = (Entity)dataBase.objects[entId.handle].Clone();
                block.AppendEntity(copy);
            }
            return id;
        }

        public void Dispose() { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> records = new List<ObjectId>();

        public bool Has(string key) => records.Any(id => Record(id).Name.Equals(key, StringComparison.OrdinalIgnoreCase));
        public bool Has(ObjectId id) => records.Contains(id);

        public ObjectId this[string key]
        {
            get
            {
                foreach (ObjectId id in records)
                    if (Record(id).Name.Equals(key, StringComparison.OrdinalIgnoreCase)) return id;
                throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            UpgradeOpen();
            ObjectId id = Database.Add(value, ObjectId);
            records.Add(id);
            return id;
        }

        private SymbolTableRecord Record(ObjectId id) => (SymbolTableRecord)Database.objects[id.handle];

        public IEnumerator<ObjectId> GetEnumerator() => records.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            UpgradeOpen();
            ObjectId id = Database.Add(entity, ObjectId);
            if (entity.Layer == null) entity.Layer = Database.Get<LayerTableRecord>(Database.Clayer).Name;
            entities.Add(id);
            return id;
        }

        internal void Append(ObjectId id) => entities.Add(id);

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public bool IsFrozen { get; set; }
        public bool IsOff { get; set; }
        public bool IsLocked { get; set; }
        public bool IsHidden { get; set; }
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
    }

    public struct DBDictionaryEntry
    {
        public string m_key;
        public ObjectId m_value;
        public string Key => m_key;
        public ObjectId Value => m_value;
        public DBDictionaryEntry(string key, ObjectId value) { m_key = key; m_value = value; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        private IEnumerable<DBDictionaryEntry> Live => entries.Where(e => e.Value.IsValid && !e.Value.IsErased);
        public int Count => Live.Count();
        public bool Contains(string key) => Live.Any(e => e.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        public bool Contains(ObjectId id) => Live.Any(e => e.Value == id);

        public ObjectId GetAt(string key)
        {
            foreach (DBDictionaryEntry e in Live)
                if (e.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) return e.Value;
            throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
        }

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            UpgradeOpen();
            entries.RemoveAll(e => e.Key.Equals(searchKey, StringComparison.OrdinalIgnoreCase));
            ObjectId id = newValue.Database == null ? Database.Add(newValue, ObjectId) : newValue.ObjectId;
            entries.Add(new DBDictionaryEntry(searchKey, id));
            return id;
        }

        public ObjectId Remove(string key)
        {
            ObjectId id = GetAt(key);
            UpgradeOpen();
            entries.RemoveAll(e => e.Value == id);
            return id;
        }

        public void Remove(ObjectId id)
        {
            UpgradeOpen();
            entries.RemoveAll(e => e.Value == id);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
