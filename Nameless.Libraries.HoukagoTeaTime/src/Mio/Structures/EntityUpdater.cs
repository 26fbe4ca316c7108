/*
 * Moves an entity vertically so that the point PointTools.GetMidPoint reports for it sits at a
 * requested elevation. Elevation boxes the value into a TransactionMoment run. That run's callback
 * computes a pure Z translation and applies it to a write-opened copy of the entity. Failures come
 * back as RomioException carrying this class's definition.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System;

namespace Nameless.Libraries.HoukagoTeaTime.Mio.Structures
{
    /// <summary>
    /// Offers features to work with `Autodesk.AutoCAD.DatabaseServices.Entity` as:
    /// - Updating heigth/elevation with recurrent instances
    /// </summary>
    public class EntityUpdater
    {
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string _ClassName = "EntityUpdater";
        private const string _Version = "1.0.0";
        private NamelessDefinition _classDefinition;
        public NamelessDefinition ClassDefinition
        {
            get
            {
                return _classDefinition;
            }
        }

        /// <summary>
        /// The entity supplied at construction; every Elevation call measures and moves this same
        /// object through its ObjectId.
        /// </summary>
        private Entity _ent;
        public EntityUpdater(Entity ent)
        {
            _classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            _classDefinition.SetMethodName("EntityUpdater::Constructor");
            _ent = ent;
        }
        public void Elevation(double newElevation)
        {
            try
            {
                TransactionMoment<object, EmptyMio> instance = new TransactionMoment<object, EmptyMio>(UpdateElevationTransaction, Errors.CanNotUpdateProperty);
                instance.Run(newElevation);
            }
            catch (RomioException e)
            {
                // Caught first so that an existing RomioException is rethrown with its message and
                // inner exception, now tagged with this class's definition; any other exception is
                // wrapped with its message only.
                throw new RomioException(e.Message, e.InnerException, _classDefinition);
            }
            catch (Exception e)
            {
                throw new RomioException(e.Message, _classDefinition);
            }
        }

        private EmptyMio UpdateElevationTransaction(Document currentDoc, Transaction tr, params object[] updateElevData)
        {
            // The value arrives boxed as object and is unboxed as double, which matches the type
            // Elevation passes.
            double newElevation = (double)updateElevData[0];
            Point3d currentMidPoint = PointTools.GetMidPoint(_ent);
            Point3d destinationPoint = new Point3d(currentMidPoint.X, currentMidPoint.Y, newElevation);
            // X and Y are unchanged, so the vector is (0, 0, newElevation - midpoint Z); e.g. a
            // midpoint at Z 2 and a new elevation of 5 give (0, 0, 3).
            var translationVector = currentMidPoint.GetVectorTo(destinationPoint);
            // The stored entity is reopened for write inside the running transaction before the
            // displacement is applied.
            Entity entForMod = (Entity)_ent.ObjectId.GetObject(OpenMode.ForWrite);
            entForMod.TransformBy(Matrix3d.Displacement(translationVector));
            return new EmptyMio();
        }
    }
}
