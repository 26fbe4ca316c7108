using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System.IO;

namespace Nameless.Libraries.HoukagoTeaTime.Mio.Entities

{
    /// <summary>
    /// Static helpers that each wrap one drawing operation in a TransactionMoment, paired with the
    /// error value linked to that operation. The moment methods receive their arguments as an
    /// object array in the order given to Run.
    /// </summary>
    public class AutoCADBlockReference
    {
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Mio.Entities";
        private const string CLASSNAME = "AutoCADBlockReference";
        private const string VERSION = "1.0.0";

        private NamelessDefinition classDefinition;

        #region Properties and C.tor stuff
        public NamelessDefinition ClassDefinition { get { return this.classDefinition; } }
        public AutoCADBlockReference()
        {
            this.classDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            this.classDefinition.SetMethodName("AutoCADBlockReference::Constructor");
        }
        #endregion

        /// <summary>
        /// Gets an attribute value from a block tag name specification. Will return a empty string type if none matches or value is not found.
        /// </summary>
        /// <param name="blkRefId">The block reference object id.</param>
        /// <param name="attName">Tag type name specification.</param>
        /// <param name="attOpt">Type of search.</param>
        /// <returns>Value of the Attribute.</returns>
        public static string GetAttributeValue(ObjectId blkRefId, string attName, AttributeNameSpecs attOpt = AttributeNameSpecs.Same)
        {
            // A tag with no match gives an empty string, not null.
            TransactionMoment<object, string> transaction = new TransactionMoment<object, string>(ExtractAttributeValueMoment, Errors.CanNotExtractAttributeValue);
            return transaction.Run(blkRefId, attName, attOpt);
        }

        /// <summary>
        /// Extracts the value of the first attribute in a block reference. Will return a empty string type if none matches or value is not found.
        /// </summary>
        /// <param name="blkRefId">The block reference object id.</param>
        /// <returns>Value of the Attribute.</returns>
        public static string ExtractFirstValue(ObjectId blkRefId)
        {
            TransactionMoment<object, string> transaction = new TransactionMoment<object, string>(ExtractFirstAttributeValueMoment, Errors.CanNotExtractAttributeValue);
            return transaction.Run(blkRefId);
        }

        /// <summary>
        /// Inserts a block reference. Please note that this file needs to be dynamic.
        /// </summary>
        public static void InsertBlockReference(Point3d insPoint, string blockName, FileInfo filePath, string blockTabRecordName = "")
        {
            // The file must exist even when the block is already defined in the drawing, because
            // this check runs before the block table is consulted.
            if (filePath.Exists)
            {
                TransactionMoment<object, EmptyMio> transaction = new TransactionMoment<object, EmptyMio>(InsBlkFromFileMoment, Errors.ErrorInsertingBlockReference);
                // The arguments go in the order InsBlkFromFileMoment reads them: point, file,
                // name, then record name. This differs from the order of this method's parameters.
                transaction.Run(insPoint, filePath, blockName, blockTabRecordName);
            }
            else
            {
                throw new RomioException(Errors.BlockFileMissing);
            }
        }

        /// <summary>
        /// Inserts a block reference that it already exists in the INSERT palette.
        /// </summary>
        public static void InsertBlockReference(Point3d insPoint, string blockName, string blockTabRecordName = "")
        {
            TransactionMoment<object, EmptyMio> transaction = new TransactionMoment<object, EmptyMio>(InsBlkMoment, Errors.ErrorInsertingBlockReference);
            transaction.Run(insPoint, blockName, blockTabRecordName);
        }

        /// <summary>
        /// Check if block record exists in Block Table
        /// </summary>
        /// <param name="blockName">Name of the block</param>
        public static bool BlockRecordExists(string blockName)
        {
            TransactionMoment<object, bool> transaction = new TransactionMoment<object, bool>(BlockRecordExistMoment, Errors.ReadingBlockTable);
            return transaction.Run(blockName);
        }

        #region Transaction Moments
        /// <summary>
        /// Extracts the value of the object attribute of a certain type name. Will return a empty string type if none matches or value is not found.
        /// </summary>
        private static string ExtractAttributeValueMoment(Document currentDoc, Transaction tr, params object[] blockRefData)
        {
            string asnVal = string.Empty;
            // The casts depend on the order of the values passed to Run in GetAttributeValue: id,
            // name, then option.
            ObjectId blkRefId = (ObjectId)blockRefData[0];
            string attName = (string)blockRefData[1];
            AttributeNameSpecs attOpt = (AttributeNameSpecs)blockRefData[2];
            BlockReference blkRef = (BlockReference)blkRefId.GetObject(OpenMode.ForRead);

            foreach (ObjectId attId in blkRef.AttributeCollection)
            {
                AttributeReference att = (AttributeReference)attId.GetObject(OpenMode.ForRead);
                // The first attribute that matches wins. Same compares tags exactly.
                // CaseNotSensitive compares them upper-cased. Like is a case-insensitive substring
                // test, so "NO" matches a tag "PART_NO". Any other option never matches and leaves
                // the result empty.
                if ((attOpt == AttributeNameSpecs.Same && att.Tag == attName) || (attOpt == AttributeNameSpecs.CaseNotSensitive && att.Tag.ToUpper() == attName.ToUpper()) || (attOpt == AttributeNameSpecs.Like && att.Tag.ToUpper().Contains(attName.ToUpper())))
                {
                    asnVal = att.TextString;
                    break;
                }
            }

            return asnVal;
        }

        /// <summary>
        /// Extracts the first attribute of a block reference. Will return a empty string type if none matches or value is not found.
        /// </summary>
        private static string ExtractFirstAttributeValueMoment(Document currentDoc, Transaction tr, params object[] blockRefData)
        {
            string asnVal = string.Empty;
            ObjectId blkRefId = (ObjectId)blockRefData[0];
            BlockReference blkRef = (BlockReference)blkRefId.GetObject(OpenMode.ForRead);
            // Without this guard, indexing an empty attribute collection would throw. A block with
            // no attributes gives an empty string instead.
            if (blkRef.AttributeCollection.Count > 0)
            {
                // "First" means index 0 of the reference's attribute collection, not the first
                // match by tag.
                AttributeReference att = (AttributeReference)tr.GetObject(blkRef.AttributeCollection[0], OpenMode.ForRead);
                asnVal = att.TextString;
            }

            return asnVal;
        }

        /// <summary>
        /// Inserts a block, loading it from the file first if it doesn't exist in the INSERT palette.
        /// </summary>
        private static EmptyMio InsBlkFromFileMoment(Document currentDoc, Transaction tr, params object[] blockRefData)
        {
            Point3d insertionPoint = (Point3d)blockRefData[0];
            FileInfo filePath = (FileInfo)blockRefData[1];
            string blockName = (string)blockRefData[2];
            string blockTabRecordName = (string)blockRefData[3];

            BlockTable bt = (BlockTable)tr.GetObject(currentDoc.Database.BlockTableId, OpenMode.ForRead);
            // The file is read only when the name is not yet defined. A block already in the
            // drawing keeps its current definition, even if the file differs.
            if (!bt.Has(blockName))
            {
                // The source database is built empty, with no default drawing, and has no
                // document, because ReadDwgFile fills it from the file.
                using (Database sourceDb = new Database(false, true))
                {
                    sourceDb.ReadDwgFile(filePath.FullName, FileOpenMode.OpenForReadAndReadShare, true, null);
                    // The third argument keeps the source database intact; it is disposed, and
                    // the file released, once the insert is done.
                    currentDoc.Database.Insert(blockName, sourceDb, true);
                }
            }

            // The block table was opened before the insert, yet the lookup by name still finds the
            // new record. Database.Insert with a block name adds the whole source drawing as a
            // block definition under blockName, whatever blocks the file holds inside.
            ObjectId blckId = bt[blockName];
            BlockReference blkRef = new BlockReference(insertionPoint, blckId);
            // Every inserted reference gets the colour RGB 255,255,255. blockTabRecordName goes on
            // to Drawer.Entity unchanged, and its default is an empty string.
            Drawer.Entity(blkRef, Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255),  blockTabRecordName);

            return new EmptyMio();
        }

        /// <summary>
        /// Inserts a block that already exists in the INSERT palette.
        /// </summary>
        private static EmptyMio InsBlkMoment(Document currentDoc, Transaction tr, params object[] blockRefData)
        {
            Point3d insertionPoint = (Point3d)blockRefData[0];
            string blockName = (string)blockRefData[1];
            string blockTabRecordName = (string)blockRefData[2];

            BlockTable bt = (BlockTable)tr.GetObject(currentDoc.Database.BlockTableId, OpenMode.ForRead);
            // A missing name is reported through RomioException with BlockNameMissing. No
            // reference is created in that case.
            if (bt.Has(blockName))
            {
                ObjectId blckId = bt[blockName];
                BlockReference blkRef = new BlockReference(insertionPoint, blckId);
                Drawer.Entity(blkRef, Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255), blockTabRecordName);

                return new EmptyMio();
            }
            else
            {
                throw new RomioException(Errors.BlockNameMissing);
            }
        }

        /// <summary>
        /// Checks if a block record exists in the block table.
        /// </summary>
        private static bool BlockRecordExistMoment(Document currentDoc, Transaction tr, params object[] blockRefData)
        {
            string blockName = (string)blockRefData[0];

            BlockTable bt = (BlockTable)tr.GetObject(currentDoc.Database.BlockTableId, OpenMode.ForRead);
            
            return bt.Has(blockName);
        }

        #endregion

    }
}
