/*
 * Traces a closed polyline around each lot-number label (text or block on the lot-number layer)
 * with the AutoCAD editor's boundary tracing. It draws the result on the boundary layer and marks
 * labels without one with a red cross on the error layer. BPolyCMD drives the run: it reads a
 * per-label status record from the drawing's named object dictionary, freezes the unrelated
 * layers, traces each label that is new or previously failed through NewBPoly, writes the statuses
 * back and restores the layers. NewBPoly appends to the shared NuBPolyResult list and uses the
 * errorLayer and boundLayer fields, so a command must set all three before its first call.
 * Progress reaches a background worker's dialog through the static index and IsFinished fields,
 * which the worker polls until the command ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.HoukagoTeaTime.Mio.Entities;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.MugiChan;
using Nameless.Libraries.HoukagoTeaTime.Yui;
using Nameless.Libraries.HoukagoTeaTime.Yui.Dialogs;
using Nameless.Libraries.HoukagoTeaTime.Yui.Structures;
using System.ComponentModel;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace LanvoTro.LANTANIA.Libraries.AutoCAD
{
    /// <summary>
    /// Hace una polilínea con los bordes de un texto de lote.
    /// </summary>
    public class BoundaryPoly
    {
        #region Local calls
        /// <summary>
        /// Nombre de comando en AutoCAD.
        /// </summary>
        #region 'CMD' - Nombre del comando en AutoCAD.
        /** *****************************************************************************************
		 * Nombre del comando en AutoCAD.
         * *****************************************************************************************/
        private const string CMD_BPOLY = "NUBPOLY";
        #endregion

        /// <summary>
        /// Mensaje mostrado en la linea de comandos.
        /// </summary>
        #region 'SELECT_MSG' - Mensaje mostrado en la linea de comandos.
        /** *****************************************************************************************
		 * Mensaje mostrado en la linea de comandos.
         * *****************************************************************************************/
        private const string SELECT_MSG = "Selecciona un punto interno de la polilínea a encontrar sus fronteras";
        #endregion

        /// <summary>
        /// Radio de la polilinea a crear.
        /// </summary>
        #region 'RADIUS' - Radio de la polilinea a crear.
        /** *****************************************************************************************
		 * Radio de la polilinea a crear.
         * *****************************************************************************************/
        private const double RADIUS = 50.0;
        #endregion

        /// <summary>
        /// Ángulo de los rayos a crear.
        /// </summary>
        #region 'ANGLE' - Ángulo de los rayos a crear.
        /** *****************************************************************************************
		 * Ángulo de los rayos a crear.
         * *****************************************************************************************/
        private const double ANGLE = 45.0;
        #endregion

        /// <summary>
        /// Capa de los números de lotes.
        /// </summary>
        #region 'LOTE_NUM_LAYER' - Capa de los números de lotes.
        /** *****************************************************************************************
		 * Capa de los números de lotes.
         * *****************************************************************************************/
        private const string LOTE_NUM_LAYER = "SMB_NUM_LOTE";
        #endregion

        /// <summary>
        /// Capa de errores.
        /// </summary>
        #region 'ERROR_LAYER' - Capa de errores.
        /** *****************************************************************************************
		 * Capa de errores.
         * *****************************************************************************************/
        private const string ERROR_LAYER = "SMB_LOTES_ERROR";
        #endregion

        /// <summary>
        /// Capa de la delimitación.
        /// </summary>
        #region 'BOUND_LAYER' - Capa de la delimitación.
        /** *****************************************************************************************
		 * Capa de la delimitación.
         * *****************************************************************************************/
        private const string BOUND_LAYER = "SMB_LOTES";
        #endregion

        /// <summary>
        /// Capa de la polilinea original.
        /// </summary>
        #region 'ORIGINAL_POLYLINE_LAYER' - Capa de la polilinea original.
        /** *****************************************************************************************
		 * Capa de la polilinea original.
         * *****************************************************************************************/
        private const string ORIGINAL_POLYLINE_LAYER = "SMB_LOTES_DESARROLLADOR";
        #endregion

        /// <summary>
        /// Flag de la validación.
        /// </summary>
        #region 'VAL_FLAG' - Flag de la validación.
        /** *****************************************************************************************
		 * Flag de la validación.
         * *****************************************************************************************/
        private const string VAL_FLAG = "Validation";
        #endregion

        /// <summary>
        /// Llave de la lista de handles de los textos de lotes.
        /// </summary>
        #region 'LOTES_HANDLE_LIST' - Llave de la lista de handles de los textos de lotes.
        /** *****************************************************************************************
		 * Llave de la lista de handles de los textos de lotes.
         * *****************************************************************************************/
        private const string LOTES_HANDLE_LIST = "HandleDbTextLotes";
        #endregion

        /// <summary>
        /// Resultados de las polilíneas generadas.
        /// </summary>
        public List<BoundaryResult> NuBPolyResult;

        /// <summary>
        /// Capa de errores.
        /// </summary>
        private AutoCADLayer errorLayer;

        /// <summary>
        /// Capa de la delimitación.
        /// </summary>
        private AutoCADLayer boundLayer;

        /// <summary>
        /// Capa de la polilinea original.
        /// </summary>
        private AutoCADLayer originalLayer;

        /// <summary>
        /// Proceso que muestra el avance.
        /// </summary>
        private BackgroundWorker bg;

        /// <summary>
        /// Indica si se corre en modo de prueba.
        /// </summary>
        private bool isTest;

        /// <summary>
        /// Avance del proceso.
        /// </summary>
        public static int index = 0;

        /// <summary>
        /// Indica si el proceso terminó.
        /// </summary>
        public static bool IsFinished = false;

        /// <summary>
        /// Filtro para la capa de número de lotes(for object selection purposes).
        /// </summary>
        #region 'OldFilterDbTextLayer' - Filtro para la capa de número de lotes(for object selection purposes).
        /** *****************************************************************************************
		 * Filtro para la capa de número de lotes(for object selection purposes).
         * *****************************************************************************************/
        public SelectionFilter OldFilterDbTextLayer
        {
            get
            {
                // Builds a new filter on each read using DXF group codes: -4 wraps the conditions
                // as (MText or DBText) and layer, 0 matches the entity's DXF type name taken from
                // its runtime class, and 8 matches the lot-number layer name. Block references are
                // not included here, unlike FilterTextLayer.
                TypedValue[] filStateMap = new TypedValue[]
                {
                    new TypedValue(-4, "<and"),
                    new TypedValue(-4, "<or"),
                    new TypedValue(0, RXObject.GetClass(typeof(MText)).DxfName),
                    new TypedValue(0, RXObject.GetClass(typeof(DBText)).DxfName),
                    new TypedValue(-4, "or>"),
                    new TypedValue(8, LOTE_NUM_LAYER),
                    new TypedValue(-4, "and>")
                };

                return new SelectionFilter(filStateMap);
            }
        }
        #endregion

        /// <summary>
        /// Filtro para todos los textos y bloques(for object selection purposes).
        /// </summary>
        #region 'FilterTextLayer' - Filtro para todos los textos y bloques(for object selection purposes).
        /** *****************************************************************************************
		 * Filtro para todos los textos y bloques(for object selection purposes).
         * *****************************************************************************************/
        public SelectionFilter FilterTextLayer
        {
            get
            {
                // Same structure as OldFilterDbTextLayer with BlockReference added to the
                // or-group, so block labels on the lot-number layer are selected too. Both
                // commands select their labels with this filter, and SelFilterRule looks for
                // labels inside a traced polyline with it.
                TypedValue[] filStateMap = new TypedValue[]
                {
                    new TypedValue(-4, "<and"),
                    new TypedValue(-4, "<or"),
                    new TypedValue(0, RXObject.GetClass(typeof(MText)).DxfName),
                    new TypedValue(0, RXObject.GetClass(typeof(DBText)).DxfName),
                    new TypedValue(0, RXObject.GetClass(typeof(BlockReference)).DxfName),
                    new TypedValue(-4, "or>"),
                    new TypedValue(8, LOTE_NUM_LAYER),
                    new TypedValue(-4, "and>")
                };

                return new SelectionFilter(filStateMap);
            }
        }
        #endregion

        /// <summary>
        /// Filtro de la capa de delimitación.(for object selection purposes).
        /// </summary>
        #region 'FilterBoundingLayer' - Filtro de la capa de delimitación.(for object selection purposes).
        /** *****************************************************************************************
		 * Filtro de la capa de delimitación.(for object selection purposes).
         * *****************************************************************************************/
        public SelectionFilter FilterBoundingLayer
        {
            get
            {
                // Only a layer condition (group code 8), so every entity type on the boundary
                // layer matches. BPolyCMD uses it to collect the existing boundary geometry, and
                // both validation checks use it to find boundary entities crossing a traced
                // outline.
                TypedValue[] filStateMap = new TypedValue[]
                {
                    new TypedValue(8, BOUND_LAYER)
                };

                return new SelectionFilter(filStateMap);
            }
        }
        #endregion

        /// <summary>
        /// El color de la cruz.
        /// </summary>
        #region 'CrossColor' - El color de la cruz.
        /** *****************************************************************************************
		 * El color de la cruz.
         * *****************************************************************************************/
        public Color CrossColor
        {
            get
            {
                // Pure red as a true colour; used for the error crosses, for the error layer's
                // colour and for the lines drawn by ChecarColision.
                return Color.FromRgb(255, 0, 0);
            }
        }
        #endregion

        #region 'Color1' - .
        public Color Color1
        {
            get
            {
                // Green, used to draw the region and its vertices in ChecarColision and, in test
                // mode, in RayCastingMode.
                return Color.FromRgb(0, 255, 0);
            }
        }
        #endregion

        #region 'Color2' - .
        public Color Color2
        {
            get
            {
                // Blue, used only for the marker around the picked point in ChecarColision.
                return Color.FromRgb(0, 0, 255);
            }
        }
        #endregion
        #region 'BPolyColor' - El color de los bloques correctos.
        /** *****************************************************************************************
		 * El color de los bloques correctos.
         * *****************************************************************************************/
        public Color BPolyColor
        {
            get
            {
                // AutoCAD colour index 5; BPolyCMD falls back to it when the boundary layer's
                // colour cannot be read because that layer is missing or locked.
                return Color.FromColorIndex(ColorMethod.ByAci, 5);
            }
        }
        #endregion
        #region 'EnableValidation' - Habilita la validación para los textos fuera de una región de área cerrada. A prueba y error
        /// <summary>
        /// Backed by a record in the drawing's named object dictionary, so every read and write
        /// goes to the database and the value is kept with the drawing. It reads false until that
        /// record holds a value.
        /// </summary>
        public bool EnableValidation
        {
            get
            {
                return GetFlag();
            }
            set
            {
                SetFlag(value);
            }
        }
        #endregion
        #region 'BPolyCMD_Test' - Echa a andar el comando para generar polilíneas con respecto al texto.
        /** *****************************************************************************************
		 * Echa a andar el comando para generar polilíneas con respecto al texto.
         * *****************************************************************************************/
        public void BPolyCMD_Test()
        {
            // isTest is read only by RayCastingMode, where it adds diagnostic drawings.
            isTest = true;

            #region Noktas
            List<Entity> ents;
            // When the selection call returns false, nothing else in this method runs.
            if (Selector.Entities("Selecciona una region de trabajo", FilterTextLayer, out ents))
            {
                // Unlike BPolyCMD, this run prepares only the error and boundary layers, freezes
                // no layer, does not zoom and stores no status in the drawing. NuBPolyResult is
                // reset, so it holds only this run's results.
                errorLayer = new AutoCADLayer(ERROR_LAYER);
                new TransactionMoment<object, bool>(ChangeLayerColor, "Error al cambiar de color la capa").Run(ERROR_LAYER, CrossColor);
                boundLayer = new AutoCADLayer(BOUND_LAYER);
                NuBPolyResult = new List<BoundaryResult>();
                for (int i = 0; i < ents.Count; i++)
                {
                    #region OldCode
                    // The trace starts at the centre of the label's bounding box. For example,
                    // extents (100,40)-(120,44) give (110,42), and the window corners lie RADIUS
                    // to each side and half of it up and down, here (60,17) and (160,67).
                    Point3d mid = PointTools.GetMidPoint(ents[i].GeometricExtents.MinPoint, ents[i].GeometricExtents.MaxPoint);
                    Point2d lowerLeft = new Point2d(mid.X - RADIUS, mid.Y - (RADIUS / 2.0));
                    Point2d upperRight = new Point2d(mid.X + RADIUS, mid.Y + (RADIUS / 2.0));
                    // Traces with colour index 1 instead of the boundary layer's colour that
                    // BPolyCMD uses.
                    ObjectIdCollection blks = NewBPoly(mid, ents[i], Color.FromColorIndex(ColorMethod.ByAci, 1));
                    #endregion
                }
            }
            #endregion
        }
        #endregion
        #region 'ChecarColision' - .
        /// <summary>
        /// Interactive check: the user picks a point and then the polygon's vertices. The code
        /// draws the polygon, its centroid and lines through both, then reports whether the polygon
        /// contains the point.
        /// </summary>
        public void ChecarColision()
        {
            Point3d P;
            Point3dCollection Pts;
            // Nothing is drawn unless both the point pick and the vertex pick succeed.
            if (Selector.Point("Selecciona un punto", out P, true) && Selector.Points("Selecciona los vertices de la zona", out Pts, false))
            {
                Region2D region = new Region2D(PointTools.Pts3Dto2D(Pts));
                // norm sets the size of the markers: a quarter of the diagonal of the region's
                // bounding box. For example, a square from (0,0) to (8,8) gives about 2.83, vertex
                // markers of about 0.94 and circles of radius about 0.71.
                double norm = region.Min.GetDistanceTo(region.Max) / 4.0;

                Drawer.Geometry2D(region, Color1, "", true);
                Drawer.GeometryVertices(region, norm / 3.0, Color1, false, false);
                // Both markers use a circle of radius norm / 4, blue around the picked point and
                // red at the centroid.
                Drawer.Cross(new Circle(P, Vector3d.ZAxis, norm / 4.0), Color2);
                Drawer.Entity(new Circle(PointTools.Point2Dto3D(region.Centroid, 0), Vector3d.ZAxis, norm / 4.0), CrossColor);

                double x = region.Centroid.X - P.X;
                double y = region.Centroid.Y - P.Y;
                double m = Math.Sqrt((x * x) + (y * y));
                double l = region.Min.GetDistanceTo(region.Max);
                double theta = Math.Atan(y / x);

                // m is the distance from the picked point to the centroid and l the bounding-box
                // diagonal. Their sum is the length handed to ExtendLineSegment, at the
                // start-point end, for the red track line.
                Segment2D track = Tools2D.ExtendLineSegment(PointTools.Point3Dto2D(P), region.Centroid, m + l, ExtendBy.StartPoint);

                Drawer.Entity(new Line(PointTools.Point2Dto3D(track.StartPoint, 0), PointTools.Point2Dto3D(track.EndPoint, 0)), CrossColor);
                Drawer.Entity(new Line(P, PointTools.Point2Dto3D(region.Centroid, 0)), CrossColor);

                // The verdict comes from Region2D.ContainsPoint alone; the drawn lines only help
                // the user see the case.
                if (region.ContainsPoint(PointTools.Point3Dto2D(P)))
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Si lo contiene.");
                else
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("No lo contiene.");
                    
            }
        }
        #endregion
        #region 'AddFlag' - Habilita la adición del NU_BOUNDARY_POLY para los textos lotes. A prueba y error.
        /// <summary>
        /// Only ever switches validation on, never off. The message prints the value read back from
        /// the drawing, so it shows what was stored.
        /// </summary>
        public void AddFlag()
        {
            if (!EnableValidation)
            {
                EnableValidation = true;
            }
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(EnableValidation.ToString());
        }
        #endregion
        #region 'BPolyCMD' - Echa a andar el comando para generar polilíneas con respecto al texto.
        /** *****************************************************************************************
		 * Echa a andar el comando para generar polilíneas con respecto al texto.
         * *****************************************************************************************/
        public void BPolyCMD()
        {
            // Clears test mode so RayCastingMode draws nothing during a normal run.
            isTest = false;

            // Keys are label handles as decimal text and values are the statuses from earlier
            // runs. Loading also creates the empty record when the drawing has none.
            Dictionary<string, StatusPoly> currentDictionary = LoadDictionaryLotes();
            if (currentDictionary.Count > 0)
            {
                // Answering Yes drops the loaded statuses, so every selected label is traced
                // again. Answering No keeps them, and labels that succeeded before are skipped.
                DialogResult result = MessageBox.Show("El proceso ya ha sido corrido una vez desea volverlo a correr. \nEl proceso anterior será eliminado", "El proceso ya ha sido cargado", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (result == DialogResult.Yes)
                    currentDictionary = new Dictionary<string, StatusPoly>();
            }

            // lista collects one handle-and-status line per label for writing back. total counts
            // the labels traced in this run, and totalSucceed counts those whose status came back
            // Succeed.
            List<string> lista = new List<string>();
            int total = 0;
            int totalSucceed = 0;

            List<Entity> ents;
            // When this selection returns false, the worker never starts and the summary reports 0
            // of 0.
            if (Selector.Entities(FilterTextLayer, out ents))
            {
                // The worker only hosts the progress dialog; the tracing itself stays in this
                // method, inside the try block below.
                bg = new BackgroundWorker();
                bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                bg.WorkerReportsProgress = true;
                bg.WorkerSupportsCancellation = true;

                // The progress worker starts before the layers are prepared and before the loop;
                // IsFinished is cleared before it starts and set true when the command body ends,
                // also when it throws, so the worker stops polling.
                IsFinished = false;
                bg.RunWorkerAsync();
                try
                {
                

                //Crea la capa de errores o la actualiza.
                errorLayer = new AutoCADLayer(ERROR_LAYER);
                // Colours the error layer red, provided it is not frozen, hidden or locked at this
                // point.
                new TransactionMoment<object, bool>(ChangeLayerColor, "Error al cambiar de color la capa").Run(ERROR_LAYER, CrossColor);

                //Crea la o actualiza la capa bound
                boundLayer = new AutoCADLayer(BOUND_LAYER);

                //Crea o actualiza la capa lote desarrollador
                originalLayer = new AutoCADLayer(ORIGINAL_POLYLINE_LAYER);

                NuBPolyResult = new List<BoundaryResult>();
                // The current layer and every layer's status are recorded first so both can be
                // restored after the loop.
                AutoCADLayer currentLayer = AutoCADLayer.GetCurrentLayer();
                List<string> lstLayers = AutoCADLayer.ListLayers();
                Dictionary<string, LayerStatus> dictionaryStatuses = new Dictionary<string, LayerStatus>();
                foreach (string item in lstLayers)
                {
                    dictionaryStatuses.Add(item, AutoCADLayer.GetLayerStatus(item));
                }
                // These removals keep the error, boundary and lot-number layers out of the freeze
                // call below.
                lstLayers.Remove(ERROR_LAYER);
                lstLayers.Remove(BOUND_LAYER);
                lstLayers.Remove(LOTE_NUM_LAYER);

                List<string> functionalLayers = new List<string>() { ERROR_LAYER, BOUND_LAYER, LOTE_NUM_LAYER, ORIGINAL_POLYLINE_LAYER };
                // The four working layers get the Functional status, and the boundary layer
                // becomes current so new entities land on it. Every other layer left in the list
                // is then frozen, and the Regen updates the display before tracing.
                AutoCADLayer.UpdateStatus(functionalLayers, LayerStatus.Functional());
                AutoCADLayer.SetCurrentLayer(new AutoCADLayer(BOUND_LAYER));
                AutoCADLayer.UpdateFreezeStatus(lstLayers, true);
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                 
                
                // labelCount is a double so that i / labelCount divides in floating point. The
                // local index hides the static field, which is why the class name is written out
                // below. With 40 labels, i = 10 gives 0.25 and a bar value of 25; the last label
                // gives 97.5, which Math.Round takes to the even 98.
                double labelCount = ents.Count;
                double index = 0.0;

                // Collected before the loop, so it holds only the boundary-layer entities that
                // existed before this run. Those are the entities moved to the original-polyline
                // layer at the end, while the new traces stay on the boundary layer.
                ObjectIdCollection onlyBoundingIdCollection = new ObjectIdCollection();
                List<Entity> boundingEntities;
                if (Selector.Entities(FilterBoundingLayer, out boundingEntities))
                {
                    foreach (Entity bEnt in boundingEntities)
                    {
                        onlyBoundingIdCollection.Add(bEnt.ObjectId);
                    }
                }

                for (int i = 0; i < ents.Count; i++)
                {
                    index = i / labelCount;
                    // The dialog bar receives the percentage of the labels done.
                    BoundaryPoly.index = (int)Math.Round(index * 100, 0);
                    #region OldCode
                    // Handle.Value is a long, so the key is its decimal text, the same form that
                    // LoadDictionaryLotes reads back.
                    string currentHandleText = ents[i].Handle.Value.ToString();

                    #region Filtro para pasar / no pasar la validacion.
                    // Only labels with no stored status or a Failed one are traced; any other
                    // stored status is carried over unchanged by the else branch.
                    if (!currentDictionary.ContainsKey(currentHandleText) || currentDictionary[currentHandleText] == StatusPoly.Failed)
                    {
                        // Zooms to a window around the label's centre, the same point the trace
                        // starts from. The window is 2 × RADIUS wide and RADIUS high and goes to
                        // Zoom.ByWindow with a factor of 1.5.
                        Point3d mid = PointTools.GetMidPoint(ents[i].GeometricExtents.MinPoint, ents[i].GeometricExtents.MaxPoint);
                        Point2d lowerLeft = new Point2d(mid.X - RADIUS, mid.Y - (RADIUS / 2.0));
                        Point2d upperRight = new Point2d(mid.X + RADIUS, mid.Y + (RADIUS / 2.0));
                        Nameless.Libraries.HoukagoTeaTime.Yui.Zoom.ByWindow(new ZoomWindow(lowerLeft, upperRight), 1.5);
                        // The boundary layer's colour is read again for each label. GetLayerColor
                        // gives null when that layer is missing or locked, and then BPolyColor is
                        // used.
                        Color layerColor = new TransactionMoment<object, Color>(GetLayerColor, "Error al obtener el color de la capa").Run(BOUND_LAYER);
                        if (layerColor == null) layerColor = BPolyColor;
                        
                        // NewBPoly appends this label's outcome to NuBPolyResult, and the lookups
                        // below find it by the label's handle.
                        ObjectIdCollection blks = NewBPoly(mid, ents[i], layerColor);

                        // The stored status is replaced by this run's outcome, so a label that
                        // failed before and succeeds now is saved as Succeed.
                        if(!currentDictionary.ContainsKey(currentHandleText))
                            currentDictionary.Add(currentHandleText, BoundaryResult.GetValue(NuBPolyResult, ents[i].Handle).Status);
                        else
                            currentDictionary[currentHandleText] = BoundaryResult.GetValue(NuBPolyResult, ents[i].Handle).Status;

                        // The result's own string form goes into the list written to the drawing.
                        lista.Add(BoundaryResult.GetValue(NuBPolyResult, ents[i].Handle).ToString());

                        if (currentDictionary[currentHandleText] == StatusPoly.Succeed)
                            totalSucceed++;
                        total++;

                    }
                    else
                    {
                        if (currentDictionary.ContainsKey(currentHandleText))
                        {
                            // A skipped label is written back with its old status: the handle and
                            // the enum's integer value joined by '|'.
                            lista.Add(currentHandleText + '|' + ((int)currentDictionary[currentHandleText]).ToString());
                        }
                    }
                    #endregion
                    #endregion
                }

                // The user's layer becomes current again before the layer statuses are restored.
                AutoCADLayer.SetCurrentLayer(currentLayer);

                if (total > 0)
                {
                    // The whole list, skipped and newly traced lots alike, and the stored lots left
                    // out of this selection, is written back to the named object dictionary.
                    // Nothing is written when no lot was traced in this run, for example when
                    // every selected lot had already succeeded.
                    foreach (KeyValuePair<string, StatusPoly> stored in currentDictionary)
                        if (!ents.Exists(ent => ent.Handle.Value.ToString() == stored.Key))
                            lista.Add(stored.Key + '|' + ((int)stored.Value).ToString());
                    // Writes the lines into the record kept under LOTES_HANDLE_LIST in the named
                    // object dictionary; LoadDictionaryLotes reads them back on the next run.
                    DManager.AddTextTypedValue(DManager.ExtractXRecord(LOTES_HANDLE_LIST, DManager.AutoCADNOD), lista.ToArray() );

                    // The pre-existing boundary geometry moves to the original-polyline layer only
                    // when at least one label was traced successfully in this run.
                    if (totalSucceed > 0)
                        AutoCADLayer.UpdateLayer(onlyBoundingIdCollection, originalLayer);
                }

                // Every layer recorded before the run gets its old status back, except the layer
                // that is current now, which is left as it is.
                foreach (string lay in dictionaryStatuses.Keys)
                {
                    if (currentLayer.LayerName != lay)
                        AutoCADLayer.SetLayerStatus(lay, dictionaryStatuses[lay]);
                }

                // SendStringToExecute queues REGEN to run after this command returns, so the final
                // redraw comes after the layers are restored.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("REGEN ", true, false, false);
                }
                finally
                {
                    IsFinished = true;
                }
            }
            // Set here as well for the path where the selection failed and the worker never
            // started.
            IsFinished = true;
            // Both messages count only the labels traced in this run; labels skipped because they
            // had already succeeded are not included in total.
            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + totalSucceed + ", de un total de " + total + ".");
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Total de elementos procesados con exito : " + totalSucceed + ", de un total de :" + total + ".");
        }
        #endregion

        #region 'GetLayerColor' - Devuelve el color de una capa.
        /// <summary>
        /// TransactionMoment callback that receives the layer name as its first extra parameter. It
        /// returns null when that parameter is missing or not a string, when the layer does not
        /// exist, or when it is locked; otherwise it returns the layer's colour. The layer table is
        /// read from the active document's database, not through doc.
        /// </summary>
        private Color GetLayerColor(Document doc, Autodesk.AutoCAD.DatabaseServices.Transaction tr, params object[] trParameters)
        {
            if (trParameters == null || trParameters.Length == 0 || !(trParameters[0] is string)) return null;

            string layerName = (string)trParameters[0];

            LayerTable layerTable = tr.GetObject(Application.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTable.Has(layerName))
            {
                LayerTableRecord layer = layerTable[layerName].GetObject(OpenMode.ForRead) as LayerTableRecord;

                if (!layer.IsLocked)
                    return layer.Color;
            }
            return null;
        }
        #endregion
        #region 'ChangeLayerColor' - Cambia el color de una capa.
        /// <summary>
        /// TransactionMoment callback that takes a layer name and a Color. It returns false only
        /// for missing or wrongly typed parameters. A missing layer, or one that is frozen, hidden
        /// or locked, is left unchanged and the call still returns true.
        /// </summary>
        private bool ChangeLayerColor(Document doc, Autodesk.AutoCAD.DatabaseServices.Transaction tr, params object[] trParameters)
        {
            if (trParameters == null || trParameters.Length < 2 || !(trParameters[0] is string)) return false;
            if (!(trParameters[1] is Color)) return false;
            
            string layerName = (string)trParameters[0];
            Color color = (Color)trParameters[1];

            LayerTable layerTable = tr.GetObject(Application.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTable.Has(layerName))
            {
                // The layer is opened for write before the state check, inside the caller's
                // transaction.
                LayerTableRecord layer = layerTable[layerName].GetObject(OpenMode.ForWrite) as LayerTableRecord;
                if(!layer.IsFrozen && !layer.IsHidden && !layer.IsLocked)
                    layer.Color = color;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Runs on the worker thread: it shows the progress dialog, then loops without pausing,
        /// pushing the static index to the bar until IsFinished becomes true, and then closes the
        /// dialog. The do-while body runs once before the test, so the bar is set at least once
        /// even when the flag is already true.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            WorkingDialog workingDialog = new WorkingDialog();
            workingDialog.Show();

            do
            {
                workingDialog.SetBar(BoundaryPoly.index);
                
            } while (!IsFinished);

            workingDialog.Close();
        }
        #region 'LoadDictionaryLotes' - Carga el diccionario de los lotes y sus errores.
        /// <summary>
        /// Returns an empty dictionary when the record does not exist, and creates the record so
        /// that BPolyCMD can later extract it and write to it.
        /// </summary>
        private Dictionary<string, StatusPoly> LoadDictionaryLotes()
        {
            #region OldCode
            Dictionary<string, StatusPoly> currentDictionary = new Dictionary<string, StatusPoly>();
            if (DManager.DictionaryExist(LOTES_HANDLE_LIST, DManager.AutoCADNOD))
            {
                //Debe extraerse los registros del diccionario.
                List<string> processed = DManager.ExtractTextTypedValues(DManager.ExtractXRecord(LOTES_HANDLE_LIST, DManager.AutoCADNOD));
                foreach (string item in processed)
                {
                    // Each stored line must have the form handle|status with an integer status. A
                    // status that does not parse becomes 0 through TryParse, and a handle that
                    // appears twice makes Add throw.
                    string[] data = item.Split('|');
       
                    int statusIndex;
                    int.TryParse(data[1],out statusIndex);
                    currentDictionary.Add(data[0], (StatusPoly)statusIndex);
                }
            }
            else
                DManager.AddXRecord(LOTES_HANDLE_LIST, DManager.AutoCADNOD);
	        #endregion

            return currentDictionary;
        }
        #endregion
        #region 'NewBPolyCMD' - Crea una polilínea desde el borde, por medio del API de borde de autocad.
        /// <summary>
        /// Crea una polilínea desde el borde, por medio del API de borde de autocad.
        /// </summary>
        /// <param name="pt">El punto interno de la polilinea</param>
        public void NewBPolyCMD(Point3d pt)
        {
            #region OldCode

            // Drives the command-line form of BOUNDARY through its English name. The '\r' after
            // the command name acts as Enter, the one after the point submits it, and the last one
            // ends point picking. For pt (10.5, 20, 0) the point is sent as 10.5,20; Z is not
            // sent.
            string txt = "_-BOUNDARY\r"
                + pt.X + "," + pt.Y + "\r" + "\r";

            // The text is queued and runs after this method returns, so no result comes back to
            // the caller.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(txt, true, false, false);

            #endregion
        }
        #endregion
        #region 'NewBPoly' - Genera una polilinea.
        /// <summary>
        /// Genera una polilinea.
        /// </summary>
        /// <param name="pt">El punto interno</param>
        /// <param name="txt">El texto como referencia</param>
        /// <returns></returns>
        public ObjectIdCollection NewBPoly(Point3d pt, Entity txt, Color colorByLayer)
        {
            // Stays empty unless a polyline was traced and drawn.
            ObjectIdCollection collection = new ObjectIdCollection();
            DBObjectCollection objs = null;

            try
            {
                // TraceBoundary with false traces the outline around the point without island
                // detection and returns new objects that are not yet in the drawing;
                // Drawer.Entities below is what draws them.
                objs = Application.DocumentManager.MdiActiveDocument.Editor.TraceBoundary(pt, false);

                if (objs.Count > 0)
                {
                    bool saveHandle = false;
                    #region OldCode
                    // Each Polyline in the result adds its own Succeed entry, so one label can get
                    // several entries; any one polyline sets saveHandle.
                    foreach (DBObject item in objs)
                    {
                        if (item is Polyline)
                        {
                            saveHandle = true;
                            NuBPolyResult.Add(new BoundaryResult { PolylineHandle = item.Handle, TextHandle = txt.Handle, Status = StatusPoly.Succeed });
                        }
                    }
                    #endregion

                    if (saveHandle)
                    { 
                        // The parameterless IsDrawable always returns true, so every traced set
                        // containing a polyline is drawn. All objects in objs, polylines or not,
                        // are drawn in the given colour and moved to the boundary layer.
                        if(IsDrawable())
                        #region OldCode
                        {
                            collection = Drawer.Entities(objs, colorByLayer);
                            AutoCADLayer.UpdateLayer(collection, boundLayer);
                        }
                        #endregion
                    }
                    else
                    {
                        // When the trace returned objects but no polyline, the label gets a red
                        // cross on the error layer and a Failed entry with a zero polyline handle,
                        // as when nothing was traced at all.
                        ObjectIdCollection crossCollection = Drawer.Cross(txt, CrossColor);
                        AutoCADLayer.UpdateLayer(crossCollection, errorLayer);
                        NuBPolyResult.Add(new BoundaryResult { PolylineHandle = new Handle(0), TextHandle = txt.Handle, Status = StatusPoly.Failed });
                    }
                }
                else
                {
                    ObjectIdCollection crossCollection = Drawer.Cross(txt, CrossColor);
                    AutoCADLayer.UpdateLayer(crossCollection, errorLayer);
                    NuBPolyResult.Add(new BoundaryResult { PolylineHandle = new Handle(0), TextHandle = txt.Handle, Status = StatusPoly.Failed });
                }
            }
            catch (System.Exception ex)
            {
                // An exception is reported on the command line with the label's text, the MText's
                // text or the value from AutoCADBlockReference.ExtractFirstValue. No entry is
                // added to NuBPolyResult for this label here.
                if (txt is DBText)
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError en la entidad: {0}\nDetalles: {1}", ((DBText)txt).TextString, ex.Message);
                else if (txt is MText)
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError en la entidad: {0}\nDetalles: {1}", ((MText)txt).Text, ex.Message);
                else if (txt is BlockReference)
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError en la entidad: {0}\nDetalles: {1}", AutoCADBlockReference.ExtractFirstValue(txt.ObjectId), ex.Message);
            }
            return collection;
        }
        #endregion
        #region 'IsDrawable1' - Actualiza la lista de poly hallados (for DLL AutoCAD usage).
        /// <summary>
        /// Actualiza la lista de poly hallados (for DLL AutoCAD usage)
        /// </summary>
        /// <param name="objs">Los poly encontrados</param>
        /// <param name="pt">El punto para evaluar </param>
        /// <param name="txt">El text al que pertenece el poly</param>
        /// <returns>Devuelve true si la evaluación fue exitosa.</returns>
        private bool IsDrawable(DBObjectCollection objs, Point3d pt, DBText txt)
        {
            // Delegates to SelFilterRule; txt is typed as DBText, so this check takes single-line
            // text labels only.
            return SelFilterRule(objs, pt, txt);
        }
        #endregion
        #region 'IsDrawable2' - Actualiza la lista de poly hallados (for basic polyline extraction).
        /// <summary>
        /// Actualiza la lista de poly hallados (for basic polyline extraction).
        /// </summary>
        /// <param name="objs">Los poly encontrados</param>
        /// <param name="pt">El punto para evaluar </param>
        /// <returns>Devuelve true si la evaluación fue exitosa.</returns>
        private bool IsDrawable(DBObjectCollection objs, Point3d pt)
        {
            // Delegates to RayCastingMode for a point-in-region test against the boundary layer.
            return RayCastingMode(objs, pt);
        }
        #endregion
        #region 'IsDrawable3' - Devuelve si el poly tiene o relación con un texto.
        /// <summary>
        /// Devuelve si el poly tiene o relación con un texto.
        /// </summary>
        /// <returns></returns>
        private bool IsDrawable()
        {
            // Always true. This is the overload NewBPoly calls, so no validation runs while
            // drawing.
            return true;
        }
        #endregion
        #region 'SelFilterRule' - Checa si el material está dentro del poly en una segunda capa.
        /// <summary>
        /// Checa si el material está dentro del poly en una segunda capa.
        /// </summary>
        /// <param name="objs">El Poly actual</param>
        /// <param name="pt">El punto interno</param>
        /// <param name="txt">El texto asociado</param>
        /// <returns></returns>
        private bool SelFilterRule(DBObjectCollection objs, Point3d pt, DBText txt)
        {
            // With validation off every traced set passes. Otherwise the result starts true and
            // turns false only in the case below.
            if (!EnableValidation) return true;

            bool result = true;

            foreach (DBObject item in objs)
            {
                // Each traced object is cast to Polyline. Its bounding box drives a
                // crossing-window search for boundary-layer entities, and its vertices drive a
                // window-polygon search for labels.
                Polyline currPolyline = Caster.CastDBObject<Polyline>(item);
                ObjectIdCollection boundedEntities;
                if (Selector.SelectByCrossingWindow(currPolyline.GeometricExtents.MinPoint,currPolyline.GeometricExtents.MaxPoint, FilterBoundingLayer, out boundedEntities))
                {
                    foreach (ObjectId id in boundedEntities)
                    {
                        ObjectIdCollection textEntities;
                        if (Selector.SelectByWindowPolygon(PointTools.ExtractPolylineVertices(currPolyline), FilterTextLayer, out textEntities) && textEntities.Count > 0)
                        {
                            // False when the first label found inside the traced polyline is this
                            // label. The break leaves only the inner loop, and no later object
                            // sets the result back to true.
                            if (textEntities[0] == txt.ObjectId)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }                
            }
            return result;
        }
        #endregion
        #region 'RayCastingMode' - Checa si el material está dentro del poly en una segunda capa. (DLL usage mode)
        private bool RayCastingMode(DBObjectCollection objs, Point3d pt)
        {
            if (!EnableValidation) return true;

            // The last traced object decides the return. It is false when the point lies inside
            // one of the boundary-layer polylines found around that object, and true when none of
            // them contains it or none was found. An empty collection gives false.
            bool result = false;

            foreach (DBObject item in objs)
            {
                Entity currentEnt = Caster.CastDBObject<Entity>(item);
                ObjectIdCollection idList;
                if (Selector.SelectByCrossingWindow(currentEnt.GeometricExtents.MinPoint, currentEnt.GeometricExtents.MaxPoint, FilterBoundingLayer, out idList))
                {
                    foreach (ObjectId id in idList)
                    {   
                        Entity bEnt = Summoner.Entity(id);
                        // Every boundary-layer entity found must be a Polyline, since it is cast
                        // directly to build the region.
                        Region2D region = new Region2D(PointTools.Pts3Dto2D(PointTools.ExtractPolylineVertices((Polyline)bEnt)));

                        // Test runs draw each candidate region, its vertices and a cross around
                        // the point, sized from a quarter of the traced object's diagonal.
                        if (isTest)
                        {
                            double norm = currentEnt.GeometricExtents.MinPoint.DistanceTo(currentEnt.GeometricExtents.MaxPoint) / 4.0;
                            Drawer.Geometry2D(region, Color1, "", true);
                            Drawer.GeometryVertices(region, norm / 5.0, Color1, false, false);
                            Drawer.Cross(new Circle(pt, Vector3d.ZAxis, norm), Color1);
                        }
                   
                        // The break stops at the first containing region, so the result stays
                        // false for this object.
                        if (region.ContainsPoint(PointTools.Point3Dto2D(pt)))
                        {
                            result = false;
                            break;
                        }

                        // Reached only for a region that does not contain the point, so the object
                        // counts as passing so far.
                        if (!result) result = true;
                    }
                }
                else result = true;
            }

            return result;
        }
        #endregion
        #region 'SetFlag' - Guarda el flag en la base de datos del dibujo.
        /// <summary>
        /// Guarda el flag en la base de datos del dibujo.
        /// </summary>
        /// <param name="flag">El valor para el flag.</param>
        private void SetFlag(bool flag)
        {
            // Creates the record on first use and otherwise reuses it. Either way the flag is
            // stored as the text of bool.ToString, "True" or "False".
            if (!DManager.DictionaryExist(VAL_FLAG, DManager.AutoCADNOD))
            {
                ObjectId id = DManager.AddXRecord(VAL_FLAG, DManager.AutoCADNOD);
                DManager.AddTextTypedValue(id, flag.ToString());
            }
            else            
            {
                ObjectId id = DManager.ExtractXRecord(VAL_FLAG, DManager.AutoCADNOD);
                DManager.AddTextTypedValue(id, flag.ToString());
            }
            return;
        }
        #endregion

        #region 'GetFlag' - Obtiene el flag de la base de datos del dibujo.
        /// <summary>
        /// Obtiene el flag de la base de datos del dibujo.
        /// </summary>
        /// <returns>El valor del flag.</returns>
        private bool GetFlag()
        {
            // Reads false when the record is missing or holds no value. Otherwise bool.Parse reads
            // the first value, which must be "True" or "False" in any letter case.
            if (DManager.DictionaryExist(VAL_FLAG, DManager.AutoCADNOD))
            {
                List<string> lstValues = DManager.ExtractTextTypedValues(DManager.ExtractXRecord(VAL_FLAG, DManager.AutoCADNOD));
                if(lstValues.Count > 0)
                    return bool.Parse(lstValues[0]);
                else
                    return false;
            }
            else
                return false;
        }
        #endregion
    }
    #endregion

}
