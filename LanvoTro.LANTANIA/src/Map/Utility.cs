/*
 * Reads and writes the Object Data records that the AutoCAD Map project of one drawing attaches to
 * its entities, and lists or checks the project's table names. The read and write methods both
 * clear the error buffer, check that the table is defined, and then open the entity's records for
 * that table. They walk each record's fields by index, pairing field cnt with the table's field
 * definition at the same position. A failure returns false and leaves a message in ErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.Project;
using Autodesk.Gis.Map.ObjectData;
using Table = Autodesk.Gis.Map.ObjectData.Table;
using DataType = Autodesk.Gis.Map.Constants.DataType;
using OpenMode = Autodesk.Gis.Map.Constants.OpenMode;

namespace LanvoTro.LANTANIA.Map
{
    public class Utility
    {
        /// <summary>
        /// Both record methods empty this on entry and append at most one message, so it holds only
        /// the reason the latest read or write call failed.
        /// </summary>
        private StringBuilder mError = new StringBuilder();
        private ProjectModel mMapProj = null;

        public Utility(Document dwg)
        {
            // Every later call goes through this project, so an instance serves only the drawing
            // passed here.
            mMapProj = HostMapApplicationServices.Application.Projects.GetProject(dwg);
        }

        public String ErrorMsg { get { return mError.ToString(); } }

        public String[] GetODTableNames()
        {
            List<string> retVal = new List<string>();
            StringCollection tableNames = mMapProj.ODTables.GetTableNames();
            foreach (String s in tableNames)
            {
                retVal.Add(s);
            }
            return retVal.ToArray();
        }

        public Boolean ODTableExists(String tableName)
        {
            return mMapProj.ODTables.IsTableDefined(tableName);
        }

        /// <summary>
        /// Returns false only for an undefined table. An entity with no records from the table
        /// still returns true, with an empty dictionary keyed by field name.
        /// </summary>
        public Boolean RetrieveODRecordFromEntity(string tableName, ObjectId entId, out Dictionary<String, Object> data)
        {
            data = new Dictionary<string, object>();
            mError.Length = 0;
            if (!mMapProj.ODTables.IsTableDefined(tableName))
            {
                mError.Append("Object Data Table is not defined: " + tableName + ".");
                return false;
            }
            Table odTable = mMapProj.ODTables[tableName];
            // Only this table's records are read, so the field definitions match them.
            using (Records records = odTable.GetObjectTableRecords(0, entId, OpenMode.OpenForWrite, false))
            {
                if (records.Count == 0)
                    return true;

                foreach (Record record in records)
                {
                    // Field position cnt in the record is matched to definition cnt, which gives
                    // the name used as the key.
                    for (Int32 cnt = 0; cnt < record.Count; cnt++)
                    {
                        FieldDefinition fieldDef = odTable.FieldDefinitions[cnt];
                        String fName = fieldDef.Name;
                        MapValue mVal = record[cnt];
                        Object value = null;
                        switch (mVal.Type)
                        {
                            case DataType.Integer:
                                value = mVal.Int32Value;
                                break;
                            case DataType.Character:
                                value = mVal.StrValue;
                                break;
                            case DataType.Real:
                                value = mVal.DoubleValue;
                                break;
                            case DataType.Point:
                                Point3d pt = mVal.Point;
                                // Points become text, so the point (1, 2, 0) is stored as
                                // "Point(1,2,0)".
                                value = String.Format("Point({0},{1},{2})", pt.X, pt.Y, pt.Z);
                                break;
                            // Any other field type is stored as null under its field name.
                            default:
                                value = null;
                                break;
                        }
                        // When several records from this table sit on one entity, the first
                        // non-null value for a field is kept. A later record only fills a field
                        // that is still null. So A = null then A = 5 gives 5, but A = 3 then A = 5
                        // keeps 3.
                        if (data.ContainsKey(fName))
                        {
                            if (data[fName] == null)
                                data[fName] = value;
                        }
                        else
                        {
                            data.Add(fName, value);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Keys in data that match no field name are ignored, and fields without a key keep their
        /// value. Returns false if the table is undefined or the entity carries no record from it.
        /// </summary>
        public Boolean UpdateODRecordToEntity(string tableName, ObjectId entId, Dictionary<String, Object> data)
        {
            mError.Length = 0;
            if (!mMapProj.ODTables.IsTableDefined(tableName))
            {
                mError.Append("Object Data Table is not defined: " + tableName + ".");
                return false;
            }
            Table odTable = mMapProj.ODTables[tableName];

            using (Records records = mMapProj.ODTables[tableName].GetObjectTableRecords(0, entId, OpenMode.OpenForWrite, false))
            {
                if (records.Count == 0)
                {
                    mError.Append("Object Data Table is not attached to Element: " + tableName + ".");
                    return false;
                }

                foreach (Record record in records)
                {
                    for (Int32 cnt = 0; cnt < record.Count; cnt++)
                    {
                        FieldDefinition fieldDef = odTable.FieldDefinitions[cnt];
                        String fName = fieldDef.Name;
                        if (data.ContainsKey(fName))
                        {
                            MapValue mVal = record[cnt];
                            // If Convert cannot turn a value into the field's type, it throws
                            // instead of returning false. Point fields and other types are left as
                            // they were.
                            switch (mVal.Type)
                            {
                                case DataType.Integer:
                                    mVal.Assign(Convert.ToInt32(data[fName]));
                                    break;
                                case DataType.Character:
                                    mVal.Assign(Convert.ToString(data[fName]));
                                    break;
                                case DataType.Real:
                                    mVal.Assign(Convert.ToDouble(data[fName]));
                                    break;
                            }
                        }
                    }
                    // Each record is passed back after its fields are assigned, including records
                    // in which no key matched.
                    records.UpdateRecord(record);
                }
            }
            return true;
        }
    }
}
