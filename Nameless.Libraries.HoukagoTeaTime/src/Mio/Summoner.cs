using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Nameless.Libraries.HoukagoTeaTime.Mio
{
    /// <summary>
    /// Summons AutoCAD's Entity from `ObjectId` or `Handle` as a `Database`.
    /// </summary>
    public class Summoner
    {
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string ClassName = "Summoner";
        private const string Version = "1.0.0";
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }
        /// <summary>
        /// Summons an `Autodesk.AutoCAD.DatabaseServices.Entity` from an `ObjectId`.
        /// </summary>
        /// <param name="objId"> The `ObjectId` where the data is retrieved.</param>
        /// <returns>An `Autodesk.AutoCAD.DatabaseServices.Entity`.</returns>
        public static Entity Entity(ObjectId objId)
        {
            // The entity is opened ForRead. Changing it needs a reopen ForWrite inside a
            // transaction, as EntityUpdater does.
            TransactionMoment<ObjectId, Entity> instance = new TransactionMoment<ObjectId, Entity>(SummonEntityTransactionMoment, Errors.CanNotSummonAnEntity);
            return instance.Run(objId);
        }
        /// <summary>
        /// Summons a class that inherith from `Autodesk.AutoCAD.DatabaseServices.Entity`.
        /// <TSource>Type that inherith from `Autodesk.AutoCAD.DatabaseServices.Entity`.</TSource>
        /// </summary>
        /// <remarks>
        /// This method assumes that ObjId has the information about TSource class. If not and invalid cast exception will be raised.
        /// </remarks>
        /// <param name="objId"> The `ObjectId` where the data is retrieved.</param>
        /// <returns>An `TSource`.</returns>
        public static T Entity<T>(ObjectId objId) where T : Entity
        {
            // Throws InvalidCastException when the object is not a T.
            return (T)Entity(objId);
        }
        /// <summary>
        /// Summons an `Autodesk.AutoCAD.DatabaseServices.DBObject` from an `ObjectId`.
        /// </summary>
        /// <param name="objId"> The `ObjectId` where the data is retrieved.</param>
        /// <returns>An `Autodesk.AutoCAD.DatabaseServices.DBObject`.</returns>
        public static DBObject Object(ObjectId objId)
        {
            TransactionMoment<ObjectId, DBObject> instance = new TransactionMoment<ObjectId, DBObject>(SummonObjectTransactionMoment, Errors.CanNotSummonAnObject);
            return instance.Run(objId);
        }
        /// <summary>
        /// Summons a collection (`List`) of `Autodesk.AutoCAD.DatabaseServices.Entity`.
        /// </summary>
        /// <param name="objIds"> The `ObjectIdCollection` where the data is retrieved.</param>
        /// <returns>A `List` of `Autodesk.AutoCAD.DatabaseServices.Entity`.</returns>
        public static List<Entity> Entities(ObjectIdCollection objIds)
        {
            try
            {
                TransactionMoment<ObjectIdCollection, List<Entity>> instance = new TransactionMoment<ObjectIdCollection, List<Entity>>(SummonEntitiesTransactionMoment, Errors.CanNotSummonAnEntity);
                return instance.Run(objIds);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // This catch must stay before the System.Exception one, because the reverse order
                // does not compile. Both wrap the message the same way.
                throw new RomioException(Tools.FormatException(Errors.CanNotBeSummonedAsEntity, ex.Message), ex);
            }
            catch (Exception e)
            {
                throw new RomioException(Tools.FormatException(Errors.CanNotBeSummonedAsEntity, e.Message), e);
            }
        }

        /// <summary>
        /// Summons a collection (`List`) of objects that inherith form `Autodesk.AutoCAD.DatabaseServices.Entity`.
        /// </summary>
        /// <param name="objIds"> The `ObjectIdCollection` where the data is retrieved.</param>
        /// <returns>A `List` of `TSource`.</returns>
        public static List<T> Entities<T>(ObjectIdCollection objIds) where T:Entity
        {
            List<T> tmpListToBeReturned = new List<T>();
            // Each element is cast in turn. The first element that is not a T throws
            // InvalidCastException, and no list is returned.
            foreach (Entity e in Entities(objIds))
            {
                tmpListToBeReturned.Add((T)e);
            }
            return tmpListToBeReturned;
        }
        /// <summary>
        /// Provides the `ObjectId` from a given _handle_.
        /// </summary>
        /// <param name="han">The handle to be converted.</param>
        /// <returns>An `ObjectId`.</returns>
        public static ObjectId Object_Id(Handle han)
        {
            // Resolves only against the active document's database.
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // false means no ObjectId is created for a handle that is not in the database.
            return db.GetObjectId(false, han, 0);
        }
        #region Helper Methods
        private static Entity SummonEntityTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] entId)
        {
            // Throws InvalidCastException if the id refers to a non-entity object; Object covers
            // those.
            return (Entity)entId[0].GetObject(OpenMode.ForRead);
        }
        private static DBObject SummonObjectTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] objId)
        {
            return objId[0].GetObject(OpenMode.ForRead);
        }
        private static List<Entity> SummonEntitiesTransactionMoment(Document currentDoc, Transaction tr, params ObjectIdCollection[] entIds)
        {
            List<Entity> tmpListToBeReturned = new List<Entity>();
            // Only entIds[0] is read. Every id must refer to an entity, and an empty collection
            // yields an empty list.
            foreach (ObjectId id in entIds[0])
            {
                tmpListToBeReturned.Add((Entity)id.GetObject(OpenMode.ForRead));
            }
            return tmpListToBeReturned;
        }
        #endregion Helper Methods
    }
}
