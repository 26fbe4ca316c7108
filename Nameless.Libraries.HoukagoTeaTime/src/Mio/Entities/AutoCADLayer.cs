using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Nameless.Libraries.HoukagoTeaTime;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Mio.Entities;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Mio.Entities
{
    /// <summary>
    /// AutoCAD Layer Class Entities.
    /// </summary>
    public class AutoCADLayer
    {
        #region Public Properties

        /// <summary>
        /// Gets the class definition.
        /// </summary>
        /// <value>The class definition.</value>
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                // A new definition object is built on each access from the class constants.
                return new NamelessDefinition(AutoCADLayer.Namespace, AutoCADLayer.ClassName, AutoCADLayer.Version);
            }
        }

        /// <summary>
        /// Get the layer name invalid characters
        /// </summary>
        /// <value>The invalid layer characters.</value>
        public static string InvalidLayerCharacters
        {
            get
            {
                // This is the set of characters the property reports as invalid in layer names.
                return "<>\":;?|,='`";
            }
        }

        /// <summary>
        /// Gets the name of the layer.
        /// </summary>
        /// <value>The name of the layer.</value>
        public string LayerName
        {
            get
            {
                return this.layName;
            }
        }

        /// <summary>
        /// Gets the color of the layer.
        /// </summary>
        /// <value>The color of the layer.</value>
        public Color LayerColor
        {
            get
            {
                return this.layColor;
            }
        }

        /// <summary>
        /// Gets the AutoCAD layer id.
        /// </summary>
        /// <value>The AutoCAD layer id.</value>
        public ObjectId Id
        {
            get
            {
                return this.layId;
            }
        }

        #endregion

        #region Private Constants

        /// <summary>
        /// Namespace
        /// </summary>
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio.Entities";

        /// <summary>
        /// Class Name
        /// </summary>
        private const string ClassName = "AutoCADLayer";

        /// <summary>
        /// Version
        /// </summary>
        private const string Version = "1.0.0";

        #endregion

        #region Private Members

        /// <summary>
        /// Layer name.
        /// </summary>
        private string layName;

        /// <summary>
        /// Layer ID.
        /// </summary>
        private ObjectId layId;

        /// <summary>
        /// Layer color.
        /// </summary>
        private Color layColor;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="Nameless.Libraries.HoukagoTeaTime.Mio.Entities.AutoCADLayer"/> class.
        /// </summary>
        /// <param name='LayerName'>
        /// Name of the layer.
        /// </param>
        /// <exception cref='RomioException'>
        /// Is thrown when any Romio's Exception occurs.
        /// </exception>
        public AutoCADLayer(string LayerName)
        {
            try
            {
                // Only the exact empty string is rejected here. Any other name, including one with
                // characters from InvalidLayerCharacters, is passed on to the transaction as
                // given.
                if (LayerName == String.Empty)
                {
                    throw new RomioException(Errors.EmptyLayerName);
                }

                this.layName = LayerName;

                // The constructor never fails silently: if the name already exists, that layer is
                // reused; otherwise a new one is added. Either way, layId points to a record in
                // the current drawing's layer table, and layColor is filled in as a side effect
                // inside the transaction.
                this.layId = new TransactionMoment<object, ObjectId>(
                    new TransactionMoment<object, ObjectId>.ActionTransaction(this.CreateLayerTransactionMoment),
                    Errors.CanNotCreateLayer).Run(new object[] { LayerName });
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                // AutoCAD errors are wrapped so callers only need to catch RomioException. The
                // original exception is kept as the inner exception.
                throw new RomioException(Tools.FormatException(Errors.CanNotCreateLayer,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.CanNotCreateLayer, exception.Message), exception);
            }
        }

        /// <summary>
        /// Updates the layer name.
        /// </summary>
        /// <param name='objIds'>
        /// Object ids collection.
        /// </param>
        /// <param name='layer'>
        /// Layer.
        /// </param>
        /// <exception cref='RomioException'>
        /// Is thrown when any Romio's Exception occurs.
        /// </exception>
        public static void UpdateLayer(ObjectIdCollection objIds, AutoCADLayer layer)
        {
            try
            {
                // The ids are turned into entities before the transaction starts. The transaction
                // then reopens each one for writing.
                var entities = Summoner.Entities(objIds);

                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(UpdateEntityLayerTransaction),
                    Errors.FailedToUpdateLayer).Run(new object[] { entities, layer });
            }
            catch (RomioException romioException)
            {
                // A RomioException from the transaction is rethrown with its inner message as the
                // text, so callers see the underlying cause rather than only the generic failure
                // text.
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(
                    Tools.FormatException(Errors.FailedToUpdateLayer, autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(
                    Tools.FormatException(Errors.FailedToUpdateLayer, exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Lists the layers.
        /// </summary>
        /// <returns>
        /// List of all defined layers.
        /// </returns>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static List<string> ListLayers()
        {
            try
            {
                // The list is built inside a transaction even though it only reads, so errors are
                // reported the same way as in the other operations.
                return new TransactionMoment<EmptyMio, List<string>>(
                    new TransactionMoment<EmptyMio, List<string>>.ActionTransaction(ListLayersTransaction),
                    Errors.FailedToListLayers).Run();
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(
                    Tools.FormatException(Errors.FailedToListLayers, autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(
                    Tools.FormatException(Errors.FailedToListLayers, exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Update layer freeze status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static void UpdateFreezeStatus(List<string> listOfLayerNames, bool status)
        {
            try
            {
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(UpdateLayerFreezeStatusTransaction),
                    Errors.FailedToUpdateFreezeStatus).Run(new object[] { listOfLayerNames, status });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateFreezeStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateFreezeStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Update layer hidden status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static void UpdateHiddenStatus(List<string> listOfLayerNames, bool status)
        {
            try
            {
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(UpdateLayerHiddenStatusTransaction),
                    Errors.FailedToUpdateHiddenStatus).Run(new object[] { listOfLayerNames, status });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateHiddenStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateHiddenStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Update layer lock status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static void UpdateLockStatus(List<string> listOfLayerNames, bool status)
        {
            try
            {
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(UpdateLayerLockStatusTransaction),
                    Errors.FailedToUpdateLockStatus).Run(new object[] { listOfLayerNames, status });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateLockStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateLockStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Update layer status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static void UpdateStatus(List<string> listOfLayerNames, LayerStatus status)
        {
            try
            {
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(UpdateLayerStatusTransaction),
                    Errors.FailedToUpdateStatus).Run(new object[] { listOfLayerNames, status });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Gets a layer status.
        /// </summary>
        /// <returns>
        /// Layer status.
        /// </returns>
        /// <param name='layerName'>
        /// Layer name.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        public static LayerStatus GetLayerStatus(string layerName)
        {
            try
            {
                // The status is read inside a read-only pass over the layer table and returned by
                // value.
                var ret = new TransactionMoment<object, LayerStatus>(
                    new TransactionMoment<object, LayerStatus>.ActionTransaction(GetLayerStatusTransaction),
                    Errors.FailedToUpdateStatus).Run(new object[] { layerName });

                return ret;
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Update layer status
        /// </summary>
        /// <param name='layerName'>Layer's name.</param>
        /// <param name='status'>Status.</param>
        public static void SetLayerStatus(string layerName, LayerStatus status)
        {
            try
            {
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(SetLayerStatusTransaction),
                    Errors.FailedToUpdateStatus).Run(new object[] { layerName, status });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedToUpdateStatus,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Sets the current layer.
        /// </summary>
        /// <param name="layer">Layer</param>
        public static void SetCurrentLayer(AutoCADLayer layer)
        {
            try
            {
                // The layer is passed as an AutoCADLayer, so its record was resolved or created
                // when that object was constructed.
                new TransactionMoment<object, EmptyMio>(
                    new TransactionMoment<object, EmptyMio>.ActionTransaction(SetCurrentLayerTransaction),
                    Errors.FailedSetCurrentLayer).Run(new object[] { layer });
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedSetCurrentLayer,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedSetCurrentLayer,
                    exception.Message),
                    exception);
            }
        }

        /// <summary>
        /// Gets the current layer.
        /// </summary>
        /// <returns>The current layer.</returns>
        public static AutoCADLayer GetCurrentLayer()
        {
            try
            {
                // An AutoCADLayer is returned rather than an id, so callers get the name, id and
                // colour together.
                return new TransactionMoment<EmptyMio, AutoCADLayer>(
                    new TransactionMoment<EmptyMio, AutoCADLayer>.ActionTransaction(GetCurrentLayerTransaction),
                    Errors.FailedGetCurrentLayer).Run();
            }
            catch (RomioException romioException)
            {
                throw new RomioException(romioException.InnerException.Message, romioException);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADException)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedGetCurrentLayer,
                    autoCADException.Message),
                    autoCADException);
            }
            catch (Exception exception)
            {
                throw new RomioException(Tools.FormatException(Errors.FailedGetCurrentLayer,
                    exception.Message),
                    exception);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create a layer.
        /// </summary>
        /// <param name='currentDoc'>A Current Document.</param>
        /// <param name='tr'>A Transaction.</param>
        /// <param name='data'>Data.</param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private ObjectId CreateLayerTransactionMoment(Document currentDoc, Transaction tr, params object[] data)
        {
            // data[0] must be the layer name string, as packed by the constructor. Any other type
            // makes the cast throw inside the transaction.
            var layerName = (string)data[0];
            ObjectId layer;

            // Get the current DB (drawing database)
            LayerTable lt = (LayerTable)currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead, false);

            // Check if the layer name exists
            if (lt.Has(layerName))
            {
                // The existing record is reused, so building an AutoCADLayer twice with the same
                // name never adds a duplicate entry. Its current colour is copied.
                layer = lt[layerName];
                LayerTableRecord layTr = layer.GetObject(OpenMode.ForRead, false) as LayerTableRecord;
                this.layColor = layTr.Color;
            }
            else
            {
                // Add the new layer to layer table
                lt.UpgradeOpen();

                // A fresh record keeps its default colour, and that default is what layColor
                // reports.
                LayerTableRecord layTr = new LayerTableRecord();
                layTr.Name = layerName;

                // Append the new layer to the layer table and the transaction.
                layer = lt.Add(layTr);

                // The colour is read after Add but before the record is handed to the transaction.
                // Nothing changes it in between.
                this.layColor = layTr.Color;

                // Add the new record to the transaction.
                tr.AddNewlyCreatedDBObject(layTr, true);
            }

            // This is the id of the existing or the newly added record. It becomes layId and is
            // used later by UpdateLayer and SetCurrentLayer.
            return layer;
        }

        /// <summary>
        /// Update a entity layer (by entity).
        /// </summary>
        /// <param name='currentDoc'>A Curret Document.</param>
        /// <param name='tr'>A Transaction.</param>
        /// <param name='data'>Data ```entities```, ```layer```.</param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static EmptyMio UpdateEntityLayerTransaction(Document currentDoc, Transaction tr, params object[] data)
        {
            // data holds the entity list first and the target layer second, matching the array
            // built in UpdateLayer.
            var entities = (List<Entity>)data[0];
            var layer = (AutoCADLayer)data[1];
            Entity entity;

            foreach (Entity e in entities)
            {
                // Each entity is reopened for writing through its ObjectId within this
                // transaction, so the change commits or rolls back with it.
                entity = e.ObjectId.GetObject(OpenMode.ForWrite) as Entity;
                // The layer must already exist. Its id comes from an AutoCADLayer built earlier,
                // which created or looked up the record.
                entity.LayerId = layer.Id;
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Update a layers freeze status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static EmptyMio UpdateLayerFreezeStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var listOfLayerNames = (List<string>)data[0];
            var status = (bool)data[1];

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            // Every record in the table is visited. Names in the list that match no layer are
            // ignored without an error, and an empty list changes nothing.
            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                // List.Contains compares names exactly, so case must match the stored layer name.
                // Duplicate names in the list have no extra effect.
                if (listOfLayerNames.Contains(ltr.Name))
                {
                    // Only matched records are upgraded to write. The others stay open for
                    // reading.
                    ltr.UpgradeOpen();
                    ltr.IsFrozen = status;
                }
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Update a layers hidden status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static EmptyMio UpdateLayerHiddenStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var listOfLayerNames = (List<string>)data[0];
            var status = (bool)data[1];

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            // Same scan as the freeze update, except the hidden flag is set. Unknown names are
            // skipped and an empty list is a no-op.
            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                if (listOfLayerNames.Contains(ltr.Name))
                {
                    ltr.UpgradeOpen();
                    ltr.IsHidden = status;
                }
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Update a layers lock status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static EmptyMio UpdateLayerLockStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var listOfLayerNames = (List<string>)data[0];
            var status = (bool)data[1];

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            // Same scan again, setting the lock flag.
            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                if (listOfLayerNames.Contains(ltr.Name))
                {
                    ltr.UpgradeOpen();
                    ltr.IsLocked = status;
                }
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Update a layers status.
        /// </summary>
        /// <param name='listOfLayerNames'>
        /// List of layer names.
        /// </param>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static EmptyMio UpdateLayerStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var listOfLayerNames = (List<string>)data[0];
            var status = (LayerStatus)data[1];

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                if (listOfLayerNames.Contains(ltr.Name))
                {
                    // The record is opened for writing once. After that, each flag is written only
                    // when it differs from the requested value.
                    ltr.UpgradeOpen();

                    // The flags are applied in the order locked, hidden, frozen, off. A layer
                    // whose flags already match is left untouched apart from being opened for
                    // writing.
                    if (ltr.IsLocked != status.IsLocked)
                    {
                        ltr.IsLocked = status.IsLocked;
                    }

                    if (ltr.IsHidden != status.IsHidden)
                    {
                        ltr.IsHidden = status.IsHidden;
                    }

                    if (ltr.IsFrozen != status.IsFrozen)
                    {
                        ltr.IsFrozen = status.IsFrozen;
                    }

                    if (ltr.IsOff != status.IsOff)
                    {
                        ltr.IsOff = status.IsOff;
                    }
                }
            }

            return new EmptyMio();
        }

        /// <summary>
        /// Gets a layer status.
        /// </summary>
        /// <returns>
        /// Layer status
        /// </returns>
        /// <param name='layerName'>
        /// Layer name.
        /// </param>
        /// <exception cref="RomioException">
        /// Is thrown when an Romio's Exception occurs.
        /// </exception>
        private static LayerStatus GetLayerStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var layerName = (string)data[0];
            LayerStatus status = new LayerStatus();
            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            // This is a linear search over the layer table using an exact, case-sensitive name
            // comparison.
            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                if (layerName == ltr.Name)
                {
                    // If no layer matches, the default LayerStatus created above is returned, so a
                    // missing name cannot be told apart from a layer with default flags.
                    status = new LayerStatus
                    {
                        IsFrozen = ltr.IsFrozen,
                        IsLocked = ltr.IsLocked,
                        IsHidden = ltr.IsHidden,
                        IsOff = ltr.IsOff
                    };
                    // Layer names are unique in the table, so the search stops at the first match.
                    break;
                }
            }

            return status;
        }

        /// <summary>
        /// Update layer status
        /// </summary>
        /// <param name='currentDoc'>Current document.</param>
        /// <param name='tr'>Transaction.</param>
        /// <param name='data'>Data ```layerName```, ```status```.</param>
        private static EmptyMio SetLayerStatusTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var layerName = (string)data[0];
            var status = (LayerStatus)data[1];

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                // Unlike UpdateStatus, this targets a single name and writes all four flags
                // without checking them first. A name that is not found leaves the drawing
                // unchanged.
                if (layerName == ltr.Name)
                {
                    ltr.UpgradeOpen();
                    ltr.IsLocked = status.IsLocked;
                    ltr.IsFrozen = status.IsFrozen;
                    ltr.IsHidden = status.IsHidden;
                    ltr.IsOff = status.IsOff;
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the current layer.
        /// </summary>
        /// <param name='currentDoc'>Current document.</param>
        /// <param name='tr'>Transaction.</param>
        /// <param name='data'>Data.</param>
        private static EmptyMio SetCurrentLayerTransaction(Document currentDoc,
            Transaction tr,
            params object[] data)
        {
            var layer = (AutoCADLayer)data[0];
            // The layer's id comes from its constructor, so the record always exists when this
            // runs.
            var layerRecord = (LayerTableRecord)layer.Id.GetObject(OpenMode.ForWrite);
            // The target layer is first brought to the Functional state, and only then made
            // current. A frozen layer cannot be set as the current layer, so this order is
            // required.
            LayerStatus stat = LayerStatus.Functional();

            if (layerRecord.IsLocked != stat.IsLocked)
            {
                layerRecord.IsLocked = stat.IsLocked;
            }

            if (layerRecord.IsHidden != stat.IsHidden)
            {
                layerRecord.IsHidden = stat.IsHidden;
            }

            if (layerRecord.IsFrozen != stat.IsFrozen)
            {
                layerRecord.IsFrozen = stat.IsFrozen;
            }

            if (layerRecord.IsOff != stat.IsOff)
            {
                layerRecord.IsOff = stat.IsOff;
            }

            // The current layer changes only after its flags have been adjusted, all within the
            // same transaction.
            currentDoc.Database.Clayer = layer.Id;

            return new EmptyMio();
        }

        /// <summary>
        /// Gets the current layer.
        /// </summary>
        /// <param name='currentDoc'>Current document.</param>
        /// <param name='tr'>Transaction.</param>
        /// <param name='data'>Data.</param>
        /// <returns>Current layer.</returns>
        private static AutoCADLayer GetCurrentLayerTransaction(Document currentDoc,
            Transaction tr,
            params EmptyMio[] data)
        {
            // The current layer's name is read here and then resolved again through the
            // constructor. Because the name exists, that finds the layer and never creates one.
            var currentLayerId = (LayerTableRecord)currentDoc.Database.Clayer.GetObject(OpenMode.ForRead);
            // Building the result starts another TransactionMoment from inside this one, to look
            // up the id and colour.
            return new AutoCADLayer(currentLayerId.Name);
        }

        /// <summary>
        /// Lists layers.
        /// </summary>
        /// <param name='currentDoc'>Current document.</param>
        /// <param name='tr'>Transaction.</param>
        /// <param name='data'>Data.</param>
        /// <returns>A list of defined layers in ```List<string>```.</returns>
        private static List<string> ListLayersTransaction(Document currentDoc,
            Transaction tr,
            params EmptyMio[] data)
        {
            // The names come back in the layer table's iteration order. No sorting or filtering is
            // applied.
            var layerList = new List<string>();

            LayerTable lt = currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            LayerTableRecord ltr;

            foreach (ObjectId layerId in lt)
            {
                ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                // Every record is listed, including layers that are frozen, hidden, locked or off.
                layerList.Add(ltr.Name);
            }

            return layerList;
        }

        #endregion
    }
}
