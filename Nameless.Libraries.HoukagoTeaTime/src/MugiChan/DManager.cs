/*
 * Wraps AutoCAD drawing-database work on named dictionaries, xrecords, extension dictionaries and
 * entity extended data behind static calls. Each dictionary operation builds a TransactionMoment
 * from one of the private methods below plus an error message, then calls Run with its own
 * arguments. The private method's signature takes a document, a transaction and the values passed
 * to Run as a params array, which it unpacks by position before doing the database work.
 * Exceptions raised inside these operations are rethrown as a KorgTritonException carrying an
 * operation-specific message, with the original kept as the inner exception. Most key-taking
 * operations first screen the key with IsDictionaryKeyIsValid, and several private methods report
 * progress on the document's editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.MugiChan
{
    /// <summary>
    /// Dictionary Manager
    /// </summary>
    public class DManager
    {
        /// <summary>
        /// The Class Namespace
        /// </summary>
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.MugiChan";

        /// <summary>
        /// The Class Name
        /// </summary>
        private const string ClassName = "DManager";

        /// <summary>
        /// The Class Version
        /// </summary>
        private const string Version = "1.0.0";

        #region Properties
        /// <summary>
        /// Gets the definition of the class.
        /// </summary>
        /// <value>
        /// The class definition.
        /// </value>
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                // Builds a new definition object from the three constants on every read, so two
                // reads never return the same instance.
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }

        public static ObjectId AutoCADNOD
        {
            get
            {
                // Reads the named objects dictionary of whichever document is active at the time
                // of the call. Pass it as parentDictionaryId to work at the drawing's root. With
                // no active document, MdiActiveDocument is null and this read throws.
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.NamedObjectsDictionaryId;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the dictionary.
        /// </summary>
        /// <param name="dictionaryName">Name of the dictionary.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static ObjectId AddDictionary(string dictionaryName, ObjectId parentDictionaryId)
        {
            // This initial value is never returned on its own: the method either assigns Run's
            // result or throws.
            ObjectId result = ObjectId.Null;

            try
            {
                // The key is screened before any transaction starts. The KorgTritonException for a
                // bad key is thrown inside the try, so one of the catch clauses below rewraps it,
                // and the caller sees ErrorCreatingDictionary with the key error as inner
                // exception. A null name makes the check itself throw, which ends in the same
                // wrapping.
                if (DManager.IsDictionaryKeyIsValid(dictionaryName))
                {
                    TransactionMoment<object, ObjectId> AddDictionaryMoment = new TransactionMoment<object, ObjectId>(AddDictionaryTransactionMoment, Errors.ErrorCreatingDictionary);

                    // Arguments go in as (name, parent id), and AddDictionaryTransactionMoment
                    // reads them back from index 0 and index 1, so this order must match. If the
                    // key already exists, the id already stored under it is returned and nothing
                    // is created.
                    result = AddDictionaryMoment.Run(dictionaryName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                // Both catch clauses wrap with the same message, so the outer exception does not
                // show which kind was raised. Only the inner exception keeps the original.
                throw new KorgTritonException(Errors.ErrorCreatingDictionary, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingDictionary, error);
            }

            return result;
        }

        /// <summary>
        /// Creates the extension dictionary.
        /// </summary>
        /// <param name="entId">The ent id.</param>
        public static ObjectId CreateExtensionDictionary(ObjectId entId)
        {
            ObjectId result = ObjectId.Null;

            try
            {
                // Takes the entity id alone. The result is the id of the entity's extension
                // dictionary, whether it was just created or already existed.
                TransactionMoment<ObjectId, ObjectId> createExtDicMoment = new TransactionMoment<ObjectId, ObjectId>(CreateExtDicTransactionMoment, Errors.ErrorCreatingExtensionDictionary);

                result = createExtDicMoment.Run(entId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingExtensionDictionary, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingExtensionDictionary, error);
            }

            return result;
        }

        /// <summary>
        /// Adds the X record.
        /// </summary>
        /// <param name="xRecordName">Name of the X record.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static ObjectId AddXRecord(string xRecordName, ObjectId parentDictionaryId)
        {
            ObjectId result = ObjectId.Null;

            try
            {
                // Same key screening and rewrapping as AddDictionary, with ErrorCreatingXRecord as
                // the outer message.
                if (DManager.IsDictionaryKeyIsValid(xRecordName))
                {
                    TransactionMoment<object, ObjectId> AddXRecordMoment = new TransactionMoment<object, ObjectId>(AddXRecordTransactionMoment, Errors.ErrorCreatingXRecord);

                    // When the key is already taken, the id stored under it is returned even if
                    // that entry is a dictionary rather than an xrecord, because the private
                    // method checks only the key.
                    result = AddXRecordMoment.Run(xRecordName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingXRecord, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingXRecord, error);
            }

            return result;
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="xRecordId">The X record identifier.</param>
        /// <param name="dxfCode">The DXF code.</param>
        /// <param name="paramValue">The param value.</param>
        public static void AddTypedValue(ObjectId xRecordId, int dxfCode, params object[] paramValue)
        {
            try
            {
                TransactionMoment<object, EmptyMio> addTptValuesMoment = new TransactionMoment<object, EmptyMio>(AddTpValuesTransactionMoment, Errors.ErrorAddingTypedValues);

                // Run receives three separate arguments, so the private method finds the id, the
                // code and the whole paramValue array at indexes 0, 1 and 2. The values stay
                // nested as one array at index 2.
                addTptValuesMoment.Run(xRecordId, dxfCode, paramValue);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="xRecordId">The X record identifier.</param>
        /// <param name="paramValue">The param value.</param>
        public static void AddTextTypedValue(ObjectId xRecordId, params string[] paramValue)
        {
            try
            {
                TransactionMoment<object, EmptyMio> addTptValuesMoment = new TransactionMoment<object, EmptyMio>(AddTextTpValuesTransactionMoment, Errors.ErrorAddingTypedValues);

                // Two arguments are passed, so the string array arrives intact at index 1. The
                // group code is fixed to DxfCode.Text by the private method rather than chosen
                // here.
                addTptValuesMoment.Run(xRecordId, paramValue);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
        }

        /// <summary>
        /// Adds the X data.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="paramValue">The param value.</param>
        public static void AddXDataTypedValue(ObjectId entityId, int dxfCode, string regAppName, params object[] paramValue)
        {
            try
            {
                TransactionMoment<object, EmptyMio> addTpValuesMoment = new TransactionMoment<object, EmptyMio>(AddTpValuesToXDataTransactionMoment, Errors.ErrorAddingTypedValues);

                // The four arguments arrive at indexes 0 to 3 in this order. The regApp name is
                // both registered and written as the first xdata entry.
                addTpValuesMoment.Run(entityId, dxfCode, regAppName, paramValue);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
        }

        /// <summary>
        /// Adds the X data.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="paramValue">The param value.</param>
        public static void AddXDataTextTypedValue(ObjectId entityId, string regAppName, params string[] paramValue)
        {
            try
            {
                TransactionMoment<object, EmptyMio> addTpValuesMoment = new TransactionMoment<object, EmptyMio>(AddTextTpValuesToXDataTransactionMoment, Errors.ErrorAddingTypedValues);

                // Passes a string[] that the private method reads back as object[]; the cast works
                // through array covariance.
                addTpValuesMoment.Run(entityId, regAppName, paramValue);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
        }

        /// <summary>
        /// Extracts the text type values.
        /// </summary>
        /// <param name="xRecordId">The X record identifier.</param>
        public static List<string> ExtractTextTypedValues(ObjectId xRecordId)
        {
            List<string> result = new List<string>();

            try
            {
                TransactionMoment<ObjectId, List<string>> extractTextTpValuesMoment = new TransactionMoment<ObjectId, List<string>>(ExtractTextTpValuesTransactionMoment, Errors.ErrorExtractingParamValue);

                // An xrecord whose Data is null yields an empty list. A stored value that is not a
                // string makes the private method's cast throw, and that surfaces here as a
                // KorgTritonException.
                result = extractTextTpValuesMoment.Run(xRecordId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorAddingTypedValues, error);
            }

            return result;
        }

        /// <summary>
        /// Extracts the X record.
        /// </summary>
        /// <param name="xRecordName">Name of the X record.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        /// <returns></returns>
        public static ObjectId ExtractXRecord(string xRecordName, ObjectId parentDictionaryId)
        {
            ObjectId result = ObjectId.Null;

            try
            {
                if (DManager.IsDictionaryKeyIsValid(xRecordName))
                {
                    TransactionMoment<object, ObjectId> readXRecordMoment = new TransactionMoment<object, ObjectId>(ReadXRecordTransactionMoment, Errors.ErrorReadingXrecord);

                    // A missing key gives ObjectId.Null rather than an exception, so callers must
                    // test IsNull before opening the result.
                    result = readXRecordMoment.Run(xRecordName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorReadingXrecord, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorReadingXrecord, error);
            }

            return result;
        }

        /// <summary>
        /// Extracts the X records.
        /// </summary>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        /// <returns></returns>
        public static List<DBDictionaryEntry> ExtractXRecords(ObjectId parentDictionaryId)
        {
            List<DBDictionaryEntry> result = new List<DBDictionaryEntry>();

            try
            {
                TransactionMoment<ObjectId, List<DBDictionaryEntry>> getXRecordEntryMoment = new TransactionMoment<ObjectId, List<DBDictionaryEntry>>(GetXRecordEntryTransactionMoment, Errors.ErrorReadingXrecord);

                // Only entries that pass the Xrecord check in the private method are returned.
                // Nested dictionaries are left out, and a parent with neither yields an empty
                // list.
                result = getXRecordEntryMoment.Run(parentDictionaryId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingXRecord, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorCreatingXRecord, error);
            }
            return result;
        }

        /// <summary>
        /// Extracts the X data.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        public static List<object> ExtractXData(ObjectId entityId)
        {
            List<object> result = new List<object>();

            try
            {
                TransactionMoment<ObjectId, List<object>> extractXDataTpValuesMoment = new TransactionMoment<ObjectId, List<object>>(ExtractXDataTpValuesTransactionMoment, Errors.ErrorReadingXData);

                // The list holds the entity's xdata values in buffer order, with group codes
                // dropped. Data written by AddXDataTypedValue therefore comes back with its
                // regAppName as the first element.
                result = extractXDataTpValuesMoment.Run(entityId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorReadingXData, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorReadingXData, error);
            }

            return result;
        }

        /// <summary>
        /// Removes the dictionary.
        /// </summary>
        /// <param name="dictionaryName">Name of the dictionary.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static bool RemoveDictionary(string dictionaryName, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                if (DManager.IsDictionaryKeyIsValid(dictionaryName))
                {
                    TransactionMoment<object, bool> removeDataMoment = new TransactionMoment<object, bool>(RemoveDataTransactionMoment, Errors.RemovingDictionary);

                    // Returns true whether or not the key existed. A missing key is not an error,
                    // and real failures arrive only as exceptions.
                    result = removeDataMoment.Run(dictionaryName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.RemovingDictionary, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.RemovingDictionary, error);
            }

            return result;
        }

        /// <summary>
        /// Removes the dictionary.
        /// </summary>
        /// <param name="dictionaryId">The dictionary identifier.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static bool RemoveDictionary(ObjectId dictionaryId, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                // Typed as <ObjectId, bool> so that the ObjectId[] overload of
                // RemoveDataTransactionMoment binds here. The <object, bool> moments bind to the
                // object[] overload instead.
                TransactionMoment<ObjectId, bool> removeDataMoment = new TransactionMoment<ObjectId, bool>(RemoveDataTransactionMoment, Errors.RemovingDictionary);

                result = removeDataMoment.Run(dictionaryId, parentDictionaryId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.RemovingDictionary, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.RemovingDictionary, error);
            }

            return result;
        }

        /// <summary>
        /// Destroys the extension dictionary.
        /// </summary>
        /// <param name="entId">The ent id.</param>
        public static bool DestroyExtensionDictionary(ObjectId entId)
        {
            bool result = false;

            try
            {
                TransactionMoment<ObjectId, bool> destroyExtDicMoment = new TransactionMoment<ObjectId, bool>(DestroyExtDicTransactionMoment, Errors.ErrorDestroyingExtDictionary);

                // Returns false when the entity has no valid extension dictionary. True means one
                // was released in this call.
                result = destroyExtDicMoment.Run(entId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.ErrorDestroyingExtDictionary, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.ErrorDestroyingExtDictionary, error);
            }

            return result;
        }

        /// <summary>
        /// Removes the X record.
        /// </summary>
        /// <param name="xRecordName">Name of the xrecord.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static bool RemoveXRecord(string xRecordName, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                // Unlike RemoveDictionary, this overload does not pass the key through
                // IsDictionaryKeyIsValid, so any string reaches the dictionary lookup.
                TransactionMoment<object, bool> removeXRecordMoment = new TransactionMoment<object, bool>(RemoveDataTransactionMoment, Errors.RemovingXRecord);

                // Shares the name-based RemoveDataTransactionMoment with RemoveDictionary. Removal
                // goes by key alone and does not check what kind of object sits under it, so a
                // dictionary with that name would be removed too.
                result = removeXRecordMoment.Run(xRecordName, parentDictionaryId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.RemovingXRecord, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.RemovingXRecord, error);
            }

            return result;
        }

        /// <summary>
        /// Removes the X record.
        /// </summary>
        /// <param name="xRecordId">The X record identifier.</param>
        /// <param name="parentDictionaryId">The parent dictionary identifier.</param>
        public static bool RemoveXRecord(ObjectId xRecordId, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                // Same id-based overload as RemoveDictionary(ObjectId, ObjectId). It returns true
                // even if the id is not among the parent's entries.
                TransactionMoment<ObjectId, bool> removeXRecordMoment = new TransactionMoment<ObjectId, bool>(RemoveDataTransactionMoment, Errors.RemovingXRecord);

                result = removeXRecordMoment.Run(xRecordId, parentDictionaryId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.RemovingXRecord, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.RemovingXRecord, error);
            }

            return result;
        }

        /// <summary>
        /// Dictionaries the exist.
        /// </summary>
        /// <param name="dictionaryName">Name of the dictionary.</param>
        public static bool DictionaryExist(string dictionaryName, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                if (DManager.IsDictionaryKeyIsValid(dictionaryName))
                {
                    // Checks only that the key is present in the parent. An xrecord stored under
                    // that name also counts as an existing dictionary.
                    TransactionMoment<object, bool> dicExistMoment = new TransactionMoment<object, bool>(DicExistTransactionMoment, Errors.VerifyingExistance);

                    result = dicExistMoment.Run(dictionaryName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }

            return result;
        }

        /// <summary>
        /// Xes the record exist.
        /// </summary>
        /// <param name="xRecordName">Name of the X record.</param>
        public static bool XRecordExist(string xRecordName, ObjectId parentDictionaryId)
        {
            bool result = false;

            try
            {
                if (DManager.IsDictionaryKeyIsValid(xRecordName))
                {
                    // Runs the same key-only check as DictionaryExist, so it does not confirm that
                    // the entry is really an xrecord.
                    TransactionMoment<object, bool> xRecordExistMoment = new TransactionMoment<object, bool>(XRecordExistTransactionMoment, Errors.VerifyingExistance);

                    result = xRecordExistMoment.Run(xRecordName, parentDictionaryId);
                }
                else
                {
                    throw new KorgTritonException(Errors.BadDictionaryKey);
                }
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }

            return result;
        }

        /// <summary>
        /// Extensions the dictionary is valid.
        /// </summary>
        /// <param name="entId">The ent id.</param>
        public static bool ExtensionDictionaryIsValid(ObjectId entId)
        {
            bool result = false;

            try
            {
                TransactionMoment<object, bool> extDicIsValidMoment = new TransactionMoment<object, bool>(ExtDicIsValidTransactionMoment, Errors.VerifyingExistance);

                // The entity id is boxed into the object[] arguments, and the private method
                // unboxes it from index 0.
                result = extDicIsValidMoment.Run(entId);
            }
            catch (RomioException error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }
            catch (System.Exception error)
            {
                throw new KorgTritonException(Errors.VerifyingExistance, error);
            }

            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the dictionary transaction moment.
        /// </summary>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static ObjectId AddDictionaryTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            ObjectId result = ObjectId.Null;
            string dictionaryName = (string)dictionaryData[0];
            ObjectId parentDictionaryId = (ObjectId)dictionaryData[1];

            // Opened for read first. Write access is requested only on the branch that actually
            // changes the dictionary.
            DBDictionary rootDic = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            // When the key already exists, the stored id is returned with no write and no message.
            // For example, calling twice with "Settings" adds one dictionary and returns the same
            // id both times.
            if (!rootDic.Contains(dictionaryName))
            {
                DBDictionary newDic = new DBDictionary();
                // SetAt needs the parent open for write. Without UpgradeOpen the call would fail,
                // because the dictionary was opened ForRead above.
                rootDic.UpgradeOpen();
                // SetAt adds the new dictionary to the database, owned by rootDic. This must
                // happen before AddNewlyCreatedDBObject, which works only on an object already in
                // the database.
                rootDic.SetAt(dictionaryName, newDic);
                // Registers the new object with the transaction, so it is committed or aborted
                // together with everything else done in it.
                tr.AddNewlyCreatedDBObject(newDic, true);
                // The new object's id becomes meaningful only after SetAt has placed it in the
                // database, which is why it is read at this point.
                result = newDic.ObjectId;
                currentDoc.Editor.WriteMessage("\n{0}{1}", Errors.NewDictionaryAdded, dictionaryName);
            }
            else
            {
                result = rootDic.GetAt(dictionaryName);
            }

            return result;
        }

        /// <summary>
        /// Adds the X record transaction moment.
        /// </summary>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static ObjectId AddXRecordTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            ObjectId result = ObjectId.Null;
            string xrecordName = (string)dictionaryData[0];
            ObjectId parentDictionaryId = (ObjectId)dictionaryData[1];

            // Same read-then-upgrade pattern as AddDictionaryTransactionMoment, but it creates an
            // empty Xrecord that the AddTypedValue methods fill later.
            DBDictionary rootDic = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            if (!rootDic.Contains(xrecordName))
            {
                Xrecord xrecord = new Xrecord();
                rootDic.UpgradeOpen();
                rootDic.SetAt(xrecordName, xrecord);
                tr.AddNewlyCreatedDBObject(xrecord, true);
                result = xrecord.ObjectId;
                currentDoc.Editor.WriteMessage("\n{0}{1}", Errors.NewXRecordAdded, xrecordName);
            }
            else
            {
                // An existing key returns its stored id unchanged, so calling again with the same
                // name never resets an xrecord's data.
                result = rootDic.GetAt(xrecordName);
            }

            return result;
        }

        /// <summary>
        /// Adds the tp values transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="tpValuesData">The tp values data.</param>
        private static EmptyMio AddTpValuesTransactionMoment(Document currentDoc, Transaction tr, params object[] tpValuesData)
        {
            ObjectId xRecordID = (ObjectId)tpValuesData[0];
            int dxfCode = (int)tpValuesData[1];
            // The values were nested as one array by the public method, so they are unpacked from
            // index 2 as a whole.
            object[] paramValues = (object[])tpValuesData[2];

            // Opened ForWrite directly, since this method always replaces the record's data.
            Xrecord xRecordInst = (Xrecord)xRecordID.GetObject(OpenMode.ForWrite);

            List<TypedValue> typedData = new List<TypedValue>();
            // One TypedValue is made per value, all with the same group code. For example, dxfCode
            // d with values {x, y} gives [(d, x), (d, y)]. An empty array gives an empty buffer.
            for (int i = 0; i < paramValues.Length; i++)
            {
                typedData.Add(new TypedValue(dxfCode, paramValues[i]));
            }

            // Assigning Data replaces the xrecord's whole contents. Two calls in a row leave only
            // the second call's values. The buffer is disposed when the using statement ends.
            using (ResultBuffer resBuf = new ResultBuffer(typedData.ToArray()))
                xRecordInst.Data = resBuf;
            currentDoc.Editor.WriteMessage("\n{0}", Errors.NewDataAddedXrecord);

            return new EmptyMio();
        }

        /// <summary>
        /// Adds the text tp values transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="tpValuesData">The tp values data.</param>
        private static EmptyMio AddTextTpValuesTransactionMoment(Document currentDoc, Transaction tr, params object[] tpValuesData)
        {
            ObjectId xRecordID = (ObjectId)tpValuesData[0];
            string[] paramValues = (string[])tpValuesData[1];

            Xrecord xRecordInst = (Xrecord)xRecordID.GetObject(OpenMode.ForWrite);
            List<TypedValue> typedData = new List<TypedValue>();
            
            for (int i = 0; i < paramValues.Length; i++)
            {
                // Every string gets DxfCode.Text as its group code, converted to int because that
                // is the form the TypedValue constructor is called with here.
                typedData.Add(new TypedValue(Convert.ToInt32(DxfCode.Text), paramValues[i]));
            }

            using (ResultBuffer resBuf = new ResultBuffer(typedData.ToArray()))
                xRecordInst.Data = resBuf;
            currentDoc.Editor.WriteMessage("\n{0}", Errors.NewDataAddedXrecord);

            return new EmptyMio();
        }

        /// <summary>
        /// Add RegApp Registry Transaction Moment
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="regData">The regData.</param>
        /// <returns></returns>
        private static bool AddRegAppRegistryTransactionMoment(Document currentDoc, Transaction tr, params string[] regData)
        {
            bool result = false;

            string regAppName = regData[0];
            // The RegAppTable is opened through the supplied transaction, ForRead until a record
            // must be added.
            RegAppTable regAppTable = (RegAppTable)tr.GetObject(currentDoc.Database.RegAppTableId, OpenMode.ForRead);
            // Checking Has first reuses an existing registration. Adding a record whose name is
            // already in the table would fail.
            result = regAppTable.Has(regAppName);

            if (!result)
            {
                // Write access is needed only to add the record, so the upgrade happens inside
                // this branch.
                regAppTable.UpgradeOpen();
                RegAppTableRecord regAppTableRecord = new RegAppTableRecord();
                regAppTableRecord.Name = regAppName;
                regAppTable.Add(regAppTableRecord);
                // The new record joins the transaction, so the registration commits together with
                // the xdata written afterwards.
                tr.AddNewlyCreatedDBObject(regAppTableRecord, true);
                currentDoc.Editor.WriteMessage("\n{0}", Errors.NewRegAppRecord);
                result = true;
            }

            // The result is true both when the name was already registered and after adding it.
            // Callers' if-guards therefore pass on every path that does not throw.
            return result;
        }

        /// <summary>
        /// Adds the tp values to X data transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="XDataInfo">The X data info.</param>
        /// <returns></returns>
        private static EmptyMio AddTpValuesToXDataTransactionMoment(Document currentDoc, Transaction tr, params object[] XDataInfo)
        {
            ObjectId entityId = (ObjectId)XDataInfo[0];
            int dxfCode = (int)XDataInfo[1];
            string regAppName = (string)XDataInfo[2];
            object[] paramValues = (object[])XDataInfo[3];

            // The application name must be registered in the RegAppTable before an entity can
            // carry xdata under it. This call does that inside the same transaction.
            if (AddRegAppRegistryTransactionMoment(currentDoc, tr, regAppName ))
            {
                Entity entity = (Entity)entityId.GetObject(OpenMode.ForWrite);

                List<TypedValue> typedData = new List<TypedValue>();
                // The application-name entry has to head the buffer, with the values after it. For
                // example, regAppName "APP" with dxfCode d and values {5, 6} gives
                // [(ExtendedDataRegAppName, "APP"), (d, 5), (d, 6)].
                typedData.Add(new TypedValue(Convert.ToInt32(DxfCode.ExtendedDataRegAppName), regAppName));

                for (int i = 0; i < paramValues.Length; i++)
                {
                    typedData.Add(new TypedValue(dxfCode, paramValues[i]));
                }

                // The buffer is built only after registration and is disposed when the using
                // statement ends.
                using (ResultBuffer resBuf = new ResultBuffer(typedData.ToArray()))
                    entity.XData = resBuf;

                currentDoc.Editor.WriteMessage("\n{0}", Errors.NewDataAddedXData);
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Adds the text tp values to X data transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="XDataInfo">The X data info.</param>
        /// <returns></returns>
        private static EmptyMio AddTextTpValuesToXDataTransactionMoment(Document currentDoc, Transaction tr, params object[] XDataInfo)
        {
            ObjectId entityId = (ObjectId)XDataInfo[0];
            string regAppName = (string)XDataInfo[1];
            // The caller hands in a string[], and this cast to object[] succeeds through array
            // covariance.
            object[] paramValues = (object[])XDataInfo[2];

            if (AddRegAppRegistryTransactionMoment(currentDoc, tr, regAppName))
            {
                Entity entity = (Entity)entityId.GetObject(OpenMode.ForWrite);

                List<TypedValue> typedData = new List<TypedValue>();
                typedData.Add(new TypedValue(Convert.ToInt32(DxfCode.ExtendedDataRegAppName), regAppName));

                for (int i = 0; i < paramValues.Length; i++)
                {
                    // Each value is stored with DxfCode.Text, so the layout is the name entry
                    // followed by one text entry per string.
                    typedData.Add(new TypedValue(Convert.ToInt32(DxfCode.Text), paramValues[i]));
                }

                ResultBuffer resBuf = new ResultBuffer(typedData.ToArray());
                entity.XData = resBuf;
                // The buffer is only needed for the assignment above and is released right after
                // it.
                resBuf.Dispose();

                currentDoc.Editor.WriteMessage("\n{0}", Errors.NewDataAddedXData);
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Creates the extension dic transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="entityID">The entity ID.</param>
        /// <returns></returns>
        private static ObjectId CreateExtDicTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] entityID)
        {
            ObjectId result = ObjectId.Null;
            // Opened ForRead, and upgraded only when a dictionary has to be created.
            Entity entity = (Entity)entityID[0].GetObject(OpenMode.ForRead);

            // Nothing is written when the entity already has an extension dictionary id. The
            // existing id is then returned unchanged.
            if (entity.ExtensionDictionary.IsNull)
            {
                entity.UpgradeOpen();
                entity.CreateExtensionDictionary();
                // The message identifies the entity by its handle.
                currentDoc.Editor.WriteMessage("\n{0}{1}", Errors.ExtDictionaryCreated, entity.Handle.ToString());
            }
            // Read after any creation, so a newly made dictionary's id is returned. For an
            // existing one, the same property gives its id.
            result = entity.ExtensionDictionary;

            return result;
        }

        /// <summary>
        /// Extracts the text tp values transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="tpValuesData">The tp values data.</param>
        private static List<string> ExtractTextTpValuesTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] tpValuesData)
        {
            List<string> result = new List<string>();
            ObjectId xRecordID = tpValuesData[0];

            Xrecord xRecordInst = (Xrecord)xRecordID.GetObject(OpenMode.ForWrite);

            // A record that was never given data has a null Data property, and that case returns
            // the empty list.
            if (xRecordInst.Data != null)
            {
                TypedValue[] paramValues = xRecordInst.Data.AsArray();

                foreach (TypedValue paramValue in paramValues)
                {
                    // Each value is cast to string. A number or any other non-string group throws
                    // InvalidCastException here, which the public wrapper rethrows. Output order
                    // follows buffer order.
                    result.Add((string)paramValue.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts the X da ta tp values transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="entityData">The entity ID.</param>
        private static List<object> ExtractXDataTpValuesTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] entityData)
        {
            List<object> result = new List<object>();
            ObjectId entityID = entityData[0];
            // Read access suffices, since XData is only read.
            Entity entityInst = (Entity)entityID.GetObject(OpenMode.ForRead);

            // An entity without extended data returns null here, and the result stays an empty
            // list.
            if (entityInst.XData != null)
            {
                TypedValue[] paramValues = entityInst.XData.AsArray();

                foreach (TypedValue paramValue in paramValues)
                {
                    // Raw values are kept and group codes are dropped. Application-name entries
                    // therefore appear in the list alongside the values they head, and the caller
                    // cannot tell them apart by code.
                    result.Add(paramValue.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the X record transaction moment.
        /// </summary>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static ObjectId ReadXRecordTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            ObjectId result = ObjectId.Null;
            string xrecordName = (string)dictionaryData[0];
            ObjectId parentDictionaryId = (ObjectId)dictionaryData[1];

            DBDictionary rootDic = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);

            // Without the key, result keeps its ObjectId.Null starting value, which the public
            // method returns to the caller.
            if (rootDic.Contains(xrecordName))
            {
                result = rootDic.GetAt(xrecordName);
            }

            return result;
        }

        /// <summary>
        /// Gets the X record entry transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="rootDictionaryId">The root dictionary identifier.</param>
        private static List<DBDictionaryEntry> GetXRecordEntryTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] rootDictionaryId)
        {
            List<DBDictionaryEntry> result = new List<DBDictionaryEntry>();
            ObjectId dictionaryId = rootDictionaryId[0];
            // Opened ForRead only, because the entries are enumerated and not changed.
            DBDictionary dictionaryInst = (DBDictionary)dictionaryId.GetObject(OpenMode.ForRead);

            ObjectId subDicId = ObjectId.Null;
            Xrecord result_entry;

            foreach (DBDictionaryEntry entry in dictionaryInst)
            {
                // m_value holds the object id stored under the entry's key, and that id is what
                // the Xrecord check tests.
                subDicId = entry.m_value;

                // An entry is kept only when Caster.TryCastDBObject<Xrecord> reports success. The
                // out value is not used afterwards, and result collects the whole entry with its
                // key.
                if (Caster.TryCastDBObject<Xrecord>(subDicId, out result_entry))
                {
                    result.Add(entry);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the data transaction moment.
        /// </summary>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static bool RemoveDataTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            bool result = false;
            string rootDictionaryNameOrKey = (string)dictionaryData[0];
            ObjectId parentDictionaryId = (ObjectId)dictionaryData[1];

            DBDictionary rootDic = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            // Membership is tested by key before the upgrade, so a missing key causes no write
            // access.
            if (rootDic.Contains(rootDictionaryNameOrKey))
            {
                rootDic.UpgradeOpen();
                // Remove takes the key out of the dictionary while it is open for write, and
                // result is set only after Remove returns.
                rootDic.Remove(rootDictionaryNameOrKey);
                result = true;
            }
            else
            {
                // A missing key also yields true, so false is never returned. The outcome is
                // either true or an exception.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Removes the data transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static bool RemoveDataTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] dictionaryData)
        {
            bool result = false;
            ObjectId dictionaryId = dictionaryData[0];
            ObjectId parentDictionaryId = dictionaryData[1];

            DBDictionary rootDic = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            // The overload taking an ObjectId checks whether that id is one of the dictionary's
            // values, not one of its keys.
            if (rootDic.Contains(dictionaryId))
            {
                rootDic.UpgradeOpen();
                rootDic.Remove(dictionaryId);
                result = true;
            }
            else
            {
                // As in the name-based overload, an id that is not present still yields true.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Destroys the ext dic transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="entityID">The entity ID.</param>
        private static bool DestroyExtDicTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] entityID)
        {
            bool result = false;
            Entity entity = (Entity)entityID[0].GetObject(OpenMode.ForRead);

            // IsValid is false when the entity has no extension dictionary. In that case nothing
            // is opened for write, and false is returned.
            if (entity.ExtensionDictionary.IsValid)
            {
                entity.UpgradeOpen();
                // Write access on the entity is required, hence the UpgradeOpen just before this
                // call.
                entity.ReleaseExtensionDictionary();
                currentDoc.Editor.WriteMessage("\n{0}", Errors.ExtensionDictionaryIsReleased);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Dics the exist transaction moment.
        /// </summary>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static bool DicExistTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            bool result = false;
            string dictionaryKey = (string)dictionaryData[0];
            ObjectId parentDictionaryId = (ObjectId)dictionaryData[1];

            DBDictionary dictionaryObj = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            // Contains tests the key only, whatever object type is stored under it.
            result = dictionaryObj.Contains(dictionaryKey);

            return result;
        }

        /// <summary>
        /// Xes the record exist transaction moment.
        /// </summary>
        /// <param name="xRecordData">The X record data.</param>
        private static bool XRecordExistTransactionMoment(Document currentDoc, Transaction tr, params object[] xRecordData)
        {
            bool result = false;
            string dictionaryKey = (string)xRecordData[0];
            ObjectId parentDictionaryId = (ObjectId)xRecordData[1];

            DBDictionary dictionaryObj = (DBDictionary)parentDictionaryId.GetObject(OpenMode.ForRead);
            // Same key-only test as DicExistTransactionMoment. It does not open the entry to check
            // that it is an Xrecord.
            result = dictionaryObj.Contains(dictionaryKey);

            return result;
        }

        /// <summary>
        /// Exts the dic is valid transaction moment.
        /// </summary>
        /// <param name="currentDoc">The current doc.</param>
        /// <param name="tr">The tr.</param>
        /// <param name="dictionaryData">The dictionary data.</param>
        private static bool ExtDicIsValidTransactionMoment(Document currentDoc, Transaction tr, params object[] dictionaryData)
        {
            bool result = false;
            ObjectId entityId = (ObjectId)dictionaryData[0];
            Entity entity = (Entity)entityId.GetObject(OpenMode.ForRead);

            // A null extension dictionary id is not valid, so an entity without one gives false.
            result = entity.ExtensionDictionary.IsValid;

            return result;
        }

        /// <summary>
        /// Determines whether the specified dictionary key is valid.
        /// </summary>
        /// <param name="dictionaryKey">The dictionary key.</param>
        public static bool IsDictionaryKeyIsValid(string dictionaryKey)
        {
            bool result = true;
            // A key is rejected if it contains any one of these characters. Length, spaces and an
            // empty string are not checked, so "" passes.
            char[] notAllowedCharacters = { '|', '*', '\\', ':', ';', '>', '<', '?', '"', ',', '=', '`', '@' };

            foreach (char character in notAllowedCharacters)
            {
                // The loop stops at the first forbidden character found. For example, "Layer:1"
                // fails on ':' and returns false, while "MyData" passes every check and returns
                // true. A null key throws here instead of returning false.
                if (dictionaryKey.Contains(character))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        #endregion
    }
}
