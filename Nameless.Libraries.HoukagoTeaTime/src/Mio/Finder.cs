/*
 * Looks up a block table record by name in the current document's block table and returns its
 * ObjectId. The public method wraps the lookup callback in a TransactionMoment, which hands the
 * callback the current document and transaction and uses the CanNotSummonAnEntity error for
 * failures.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Autodesk.AutoCAD.ApplicationServices;
namespace Nameless.Libraries.HoukagoTeaTime.Mio
{
    public class Finder
    {
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string ClassName = "Finder";
        private const string Version = "1.0.0";
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }

        public static ObjectId BlockTableRecordNameId(string blockTableRecordName)
        {
            TransactionMoment<string, ObjectId> instance = new TransactionMoment<string, ObjectId>(ExtractBlockTableRecordIdTransactionMoment, Errors.CanNotSummonAnEntity);
            return instance.Run(blockTableRecordName);
        }


        private static ObjectId ExtractBlockTableRecordIdTransactionMoment(Autodesk.AutoCAD.ApplicationServices.Document currentDoc, Transaction tr, params string[] data)
        {
            // Starts as the default ObjectId, which is what callers get back when no record has
            // the requested name.
            ObjectId btrId = new ObjectId();
            BlockTable tblBlockTable = (BlockTable)currentDoc.Database.BlockTableId.GetObject(OpenMode.ForRead);
            // Only the first string argument is used as the record name.
            if (tblBlockTable.Has(data[0]))
            {
                btrId = tblBlockTable[data[0]];
            }
            return btrId;
        }
    }
}
