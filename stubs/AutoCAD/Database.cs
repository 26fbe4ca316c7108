// Stand-in for AutoCAD's API (Autodesk.AutoCAD.DatabaseServices): a drawing database in memory with AutoCAD's transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum FileOpenMode { OpenForReadAndAllShare, OpenForReadAndReadShare, OpenForReadAndWriteNoShare }

    public enum DxfCode { Operator = -4, Start = 0, Text = 1, LayerName = 8, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001 }

    public struct Handle
    {
        public long Value { get; }
        public Handle(long value) { Value = value; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal readonly Database db;
        internal readonly long handle;
        internal ObjectId(Database db, long handle) { this.db = db; this.handle = handle; }
        public static ObjectId Null => new ObjectId();
        public bool IsNull => db == null;
        public bool IsValid => db != null && db.objects.ContainsKey(handle);
        public bool IsErased => IsValid && db.objects[handle].IsErased;
        public Handle Handle => new Handle(handle);
        public Database Database => db;
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);
        public DBObject GetObject(OpenMode mode, bool openErased) => db.TransactionManager.Open(this, mode, openErased);
        public static bool operator ==(ObjectId a, ObjectId b) => a.db == b.db && a.handle == b.handle;
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object o) => o is ObjectId id && id == this;
        public override int GetHashCode() => handle.GetHashCode();
        public override string ToString() => "(" + handle + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public class DBObjectCollection : List<DBObject> { }

    public abstract class DBObject : Runtime.RXObject, IDisposable
    {
        internal Database db;
        internal long handle;
        internal ObjectId extensionDictionary;
        private ResultBuffer xData;

        public ObjectId ObjectId => db == null ? ObjectId.Null : new ObjectId(db, handle);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(handle);
        public Database Database => db;
        public ObjectId OwnerId { get; internal set; }
        public bool IsErased { get; private set; }
        public ObjectId ExtensionDictionary => extensionDictionary;

        public ResultBuffer XData
        {
            get { return xData == null ? null : new ResultBuffer(xData.AsArray()); }
            set
            {
                // AutoCAD keeps one XData group per application and replaces the group it is given.
                var groups = new Dictionary<string, List<TypedValue>>();
                foreach (var group in Groups(xData).Concat(Groups(value))) groups[(string)group[0].Value] = group;
                xData = groups.Count == 0 ? null : new ResultBuffer(groups.Values.SelectMany(g => g).ToArray());
            }
        }

        private static IEnumerable<List<TypedValue>> Groups(ResultBuffer rb)
        {
            List<TypedValue> group = null;
            foreach (TypedValue tv in rb?.AsArray() ?? new TypedValue[0])
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    if (group != null) yield return group;
                    group = new List<TypedValue>();
                }
                group?.Add(tv);
            }
            if (group != null) yield return group;
        }

        public void UpgradeOpen() => db?.TransactionManager.Record(this);
        /// <summary>
        /// Erase opens the object for write itself in this stub; AutoCAD throws unless the object
        /// is already open for write.
        /// </summary>
        public void Erase() { UpgradeOpen(); IsErased = true; }

        public void CreateExtensionDictionary()
        {
            if (!extensionDictionary.IsNull) return;
            var dictionary = new DBDictionary();
            db.Add(dictionary, ObjectId);
            extensionDictionary = dictionary.ObjectId;
        }

        public void ReleaseExtensionDictionary()
        {
            // The extension dictionary is erased whatever it holds in this stub; AutoCAD releases
            // it only when it is empty and the owner is open for write.
            extensionDictionary.GetObject(OpenMode.ForWrite).Erase();
            extensionDictionary = ObjectId.Null;
        }

        /// <summary>
        /// Dispose does nothing in this stub; in AutoCAD it closes an open object, and deletes one
        /// that was never added to a database.
        /// </summary>
        public void Dispose() { }

        /// <summary>The state of the object's fields, so that an aborted transaction can put it back.</summary>
        internal Dictionary<FieldInfo, object> Snapshot()
        {
            var state = new Dictionary<FieldInfo, object>();
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    state[f] = Copy(f.GetValue(this));
            return state;
        }

        internal void Restore(Dictionary<FieldInfo, object> state)
        {
            foreach (var pair in state) pair.Key.SetValue(this, Copy(pair.Value));
        }

        private static object Copy(object value)
        {
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(item);
                return copy;
            }
            return value;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly TransactionManager manager;
        internal readonly Dictionary<DBObject, Dictionary<FieldInfo, object>> opened = new Dictionary<DBObject, Dictionary<FieldInfo, object>>();
        internal readonly List<DBObject> added = new List<DBObject>();
        private bool done;

        internal Transaction(TransactionManager manager) { this.manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (!id.IsValid) throw new Runtime.Exception(Runtime.ErrorStatus.NullObjectId);
            DBObject obj = id.db.objects[id.handle];
            if (obj.IsErased && !openErased) throw new Runtime.Exception(Runtime.ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) manager.Record(obj);
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) added.Add(obj);
        }

        public void Commit()
        {
            done = true;
            manager.End(this, true);
        }

        public void Abort()
        {
            if (done) return;
            done = true;
            manager.End(this, false);
        }

        public void Dispose() => Abort();
    }

    public class TransactionManager
    {
        private readonly Database db;
        private readonly Stack<Transaction> stack = new Stack<Transaction>();
        internal TransactionManager(Database db) { this.db = db; }

        public Transaction TopTransaction => stack.Count > 0 ? stack.Peek() : null;

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            stack.Push(tr);
            return tr;
        }

        internal DBObject Open(ObjectId id, OpenMode mode, bool openErased)
        {
            // With no transaction running, the stub hands back the object directly; AutoCAD's
            // ObjectId.GetObject throws when there is no top transaction.
            if (TopTransaction != null) return TopTransaction.GetObject(id, mode, openErased);
            if (!id.IsValid) throw new Runtime.Exception(Runtime.ErrorStatus.NullObjectId);
            return db.objects[id.handle];
        }

        internal void Record(DBObject obj)
        {
            Transaction tr = TopTransaction;
            if (tr != null && !tr.opened.ContainsKey(obj)) tr.opened[obj] = obj.Snapshot();
        }

        internal void End(Transaction tr, bool commit)
        {
            if (stack.Count == 0 || stack.Peek() != tr) return;
            stack.Pop();
            Transaction outer = TopTransaction;
            if (commit)
            {
                if (outer == null) return;
                foreach (var pair in tr.opened)
                    if (!outer.opened.ContainsKey(pair.Key)) outer.opened[pair.Key] = pair.Value;
                outer.added.AddRange(tr.added);
                return;
            }
            foreach (var pair in tr.opened) pair.Key.Restore(pair.Value);
            foreach (DBObject obj in tr.added) db.Remove(obj);
        }
    }
}
