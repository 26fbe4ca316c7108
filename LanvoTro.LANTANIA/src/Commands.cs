/*
 * Adds AutoCAD commands that copy identifiers from text into object data records. The texts are
 * CUVs, lot numbers and block numbers on their own layers. The records belong to building, lot and
 * block outline polylines, and results are marked with solid hatches on status layers. The batch
 * capture commands pick outlines through layer filters, save and freeze every unrelated layer,
 * zoom to each outline and hand it to ProcesaPolilinea or ProcesaPolilineaSimple. For blocks and
 * lots they also copy a confirmed number onto the lots or buildings found inside. Afterwards
 * UpdateStatus restores the saved layer states, then the former current layer and view come back,
 * and the Detecta methods chain a zoom-extents to the 4MANZANAS, 4LOTES or 4CUVS commands through
 * a CommandEnded handler those commands detach.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using LanvoTro.LANTANIA.Libraries.AutoCAD;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Yui;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Yui.Structures;
using Nameless.Libraries.HoukagoTeaTime.Mio.Entities;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;

namespace LanvoTro.LANTANIA
{
    public partial class Commands
    {
        // Definimos los prefijos y nombres
        // base para los comandos personalizados
        private const String CMD_NUBPOLY = "CREAR_LOTES";
        /// <summary>
        /// These constants do not register anything: each CommandMethod attribute below repeats its
        /// command name as a literal, so editing a constant here changes no command name.
        /// </summary>
        private const String CMD_ARCOS = "SIMPLIFICA_ARCOS";
        private const String CMD_DETECTOR_CUVS = "CAPTURA_CUVS";
        private const String CMD_DETECTOR_CUVS_VV = "CAPTURA_CUVS_VV";
        private const String CMD_DETECTOR_LOTES = "CAPTURA_NUMS_LOTES";
        private const String CMD_DETECTOR_LOTES_VV = "CAPTURA_NUMS_LOTES_VV";
        private const String CMD_DETECTOR_MANZANAS = "CAPTURA_NUMS_MANZANAS";

        // Variantes del nombre de
        // las capas oficiales
        private const String LAYER_CONSTRUCCIONES = "SMB_CONSTRUCCIONES";
        /// <summary>
        /// Input layers: outline polylines on the building, lot and block layers receive the object
        /// data, while texts on the CUV, lot-number and block-number layers supply the values.
        /// </summary>
        private const String LAYER_LOTES = "SMB_LOTES";
        private const String LAYER_MANZANAS = "SMB_MANZANAS";
        private const String LAYER_CUVS = "SMB_CUV";
        private const String LAYER_NUM_LOTES = "SMB_NUM_LOTE";
        private const String LAYER_NUM_MANZANAS = "SMB_NUM_MANZANA";

        /// <summary>
        /// Status layers: ACTUALIZA_CUV moves its hatches onto the building status layer, block
        /// capture erases hatches on the lot status layer inside a confirmed block, and lot capture
        /// erases hatches on the building status layer inside a confirmed lot.
        /// </summary>
        private const String LAYER_RESULTADO_CONSTRUCCIONES = "SMB_CONSTRUCCIONES_STATUS";
        private const String LAYER_RESULTADO_LOTES = "SMB_LOTES_STATUS";
        private const String LAYER_RESULTADO_MANZANAS = "SMB_MANZANAS_STATUS";

        /// <summary>
        /// Instanciamos un objeto
        /// para trabajar con la clase
        /// BoundaryPoly
        /// </summary>
        private BoundaryPoly BoundaryP;

        /// <summary>
        /// Capa donde se registran los resultados
        /// del proceso en curso
        /// </summary>
        private AutoCADLayer layer;

        /// <summary>
        /// Filtro que se utiliza para seleccion
        /// de polilineas que representan a las construcciones
        /// </summary>
        private SelectionFilter FilterConstrucciones
        {
            // Each read builds a new filter that matches lightweight polylines on the building
            // layer; the DXF name of the Polyline class is used, so old-style 2D and 3D polylines
            // are left out.
            get
            {
                return new SelectionFilter(new TypedValue[]
                {
                   new TypedValue((int)DxfCode.Operator, "<and"),
                   new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof(Polyline)).DxfName),
                   new TypedValue((int) DxfCode.LayerName, LAYER_CONSTRUCCIONES), 
                   new TypedValue((int)DxfCode.Operator, "and>")
                });
            }
        }

        /// <summary>
        /// Filtro que se utiliza para seleccion
        /// de polilineas que representan a los lotes
        /// </summary>
        private SelectionFilter FilterLotesPolylines
        {
            // Same shape as FilterConstrucciones, limited to polylines on the lot layer.
            get
            {
                return new SelectionFilter(new TypedValue[]
                {
                   new TypedValue((int)DxfCode.Operator, "<and"),
                   new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof(Polyline)).DxfName),
                   new TypedValue((int) DxfCode.LayerName, LAYER_LOTES), 
                   new TypedValue((int)DxfCode.Operator, "and>")
                });
            }
        }
        /// <summary>
        /// Filtro que se utiliza para seleccion
        /// de polilineas que representan a las manzanas
        /// </summary>
        private SelectionFilter FilterManzanasPolylines
        {
            // Same shape as FilterConstrucciones, limited to polylines on the block layer.
            get
            {
                return new SelectionFilter(new TypedValue[]
                {
                   new TypedValue((int)DxfCode.Operator, "<and"),
                   new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof(Polyline)).DxfName),
                   new TypedValue((int) DxfCode.LayerName, LAYER_MANZANAS), 
                   new TypedValue((int)DxfCode.Operator, "and>")
                });
            }
        }

        /// <summary>
        /// Número de serie de la instalación de AutoCAD
        /// </summary>
        private String ACADSerial
        {
            get
            {
                // The as cast gives null instead of throwing when the system variable's value is
                // not a string.
                return Application.GetSystemVariable("_PKSER") as String;
            }
        }

        /// <summary>
        /// AutoCAD Document Alias
        /// </summary>
        private Document DWG
        {
            get
            {
                // Looked up on every access, so after a document switch it names the newly active
                // drawing, not the one a command began in.
                return Application.DocumentManager.MdiActiveDocument;
            }
        }


        /// <summary>
        /// Lets the user supply a building's CUV and lot number by hand: one building outline is
        /// picked, then exactly two texts, and both values are written into that outline's object
        /// data record. A selection with any other number of texts ends the command with no message
        /// and no change.
        /// </summary>
        [CommandMethod("ACTUALIZA_CUV_MANUAL")]
        public void ActualizaCUVManual()
        {
            Editor ed = DWG.Editor;
            Polyline outputPl = null;
            ObjectId plobjId;

            if (Selector.Entity<Polyline>("Selecciona un elemento de la capa " + LAYER_CONSTRUCCIONES + " para actualizar su CUV", out outputPl))
            {
                // Selector.Entity accepts a polyline from any layer, so the layer is checked here
                // and anything off the building layer stops the command after an error line.
                if (outputPl.Layer != LAYER_CONSTRUCCIONES)
                {
                    ed.WriteMessage("\nError: Esa polilinea no es de la capa " + LAYER_CONSTRUCCIONES + " \n");
                    return;
                }
                else
                {
                    // Obtenemos la referencia de la polilinea a editar
                    plobjId = outputPl.ObjectId;
                    string textoCUV = "";
                    string textoLOTE = "";

                    // Matches DBText entities on either the CUV layer or the lot-number layer; the
                    // <or ... or> group sits inside the <and ... and> group so the type condition
                    // applies to both layers.
                    SelectionFilter filter = new SelectionFilter(new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.Operator, "<and"),
                        new TypedValue( (int)DxfCode.Start, RXObject.GetClass(typeof(DBText)).DxfName),
                        new TypedValue((int)DxfCode.Operator, "<or"),
                        new TypedValue((int)DxfCode.LayerName, LAYER_CUVS),
                        new TypedValue((int)DxfCode.LayerName, LAYER_NUM_LOTES),
                        new TypedValue((int)DxfCode.Operator, "or>"),
                        new TypedValue((int)DxfCode.Operator, "and>")
                    });

                    // Only texts on the CUV and lot number layers are taken, and exactly two of
                    // them, read at indexes 0 and 1. The layer of the first one decides which text
                    // is the CUV and which is the lot number, so they can be picked in either order.
                    if (Selector.Entities("Selecciona la Clave Unica de Vivienda (CUV) seguida del Numero de Lote [CUV|NUM_LOTE]:", filter, out List<Entity> lstSelected) && lstSelected.Count == 2)
                    {
                        // The cast holds because the filter only lets text entities through.
                        List<DBText> lstTags = lstSelected.Cast<DBText>().ToList();
                        if (lstTags[0].Layer == LAYER_CUVS)
                        {
                            textoCUV = lstTags[0].TextString;
                            textoLOTE = lstTags[1].TextString;
                        }
                        else
                        {
                            textoLOTE = lstTags[0].TextString;
                            textoCUV = lstTags[1].TextString;
                        }
                        
                        // Both fields are always written, so the record's previous CUV and
                        // NUM_LOTE values are replaced by the picked texts.
                        Dictionary<string, object> recordData = new Dictionary<string, object>();
                        recordData.Add("CUV", textoCUV);
                        recordData.Add("NUM_LOTE", textoLOTE);

                        Map.Utility mapUtil = new Map.Utility(DWG);
                        // On failure the helper's ErrorMsg is printed and the command stops before
                        // echoing anything.
                        if (!mapUtil.UpdateODRecordToEntity(LAYER_CONSTRUCCIONES, plobjId, recordData))
                        {
                            ed.WriteMessage("\nError: " + mapUtil.ErrorMsg);
                            return;
                        }

                        // One line per written field, so the user sees exactly the two values
                        // stored.
                        foreach (KeyValuePair<string, object> kvp in recordData)
                        {
                            ed.WriteMessage("\nCampo: {0} -> Valor: {1}", kvp.Key, kvp.Value);
                        }
                    }
                }

            }

        }




        /// <summary>
        /// Automatic CUV capture for one picked building: DBText entities touching its outline are
        /// read, a solid hatch is added over it, and the values found are written into its object
        /// data record.
        /// </summary>
        [CommandMethod("ACTUALIZA_CUV")]
        public void ActualizaCUV()
        {
            Editor ed = DWG.Editor;
            ObjectId plobjId;
            ObjectIdCollection collectionFinal = new ObjectIdCollection();
            // Hatches created below are moved to this layer at the end of the command.
            AutoCADLayer vivLayer = new AutoCADLayer(LAYER_RESULTADO_CONSTRUCCIONES);

            Polyline outputPl;
            if (Selector.Entity<Polyline>("Selecciona un elemento de la capa " + LAYER_CONSTRUCCIONES + " para actualizar su CUV", out outputPl))
            {
                if (outputPl.Layer != LAYER_CONSTRUCCIONES)
                {
                    ed.WriteMessage("\nError: Esa polilinea no es de la capa " + LAYER_CONSTRUCCIONES + " \n");
                    return;
                }
                else
                {
                    // Obtenemos la referencia de la polilinea a editar
                    plobjId = outputPl.ObjectId;
                    string textoCUV = "";
                    string textoLOTE = "";

                    SelectionFilter filter = new SelectionFilter(new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.Operator, "<and"),
                        new TypedValue( (int)DxfCode.Start, RXObject.GetClass(typeof(DBText)).DxfName),
                        new TypedValue((int)DxfCode.Operator, "<or"),
                        new TypedValue((int)DxfCode.LayerName, LAYER_CUVS),
                        new TypedValue((int)DxfCode.LayerName, LAYER_NUM_LOTES),
                        new TypedValue((int)DxfCode.Operator, "or>"),
                        new TypedValue((int)DxfCode.Operator, "and>")
                    });

                    // The outline's own vertices form the selection polygon, so a text is found
                    // whether it lies inside the building or crosses its edge.
                    Point3dCollection collectionP = Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility.PointTools.ExtractPolylineVertices(outputPl);

                    if (Nameless.Libraries.HoukagoTeaTime.Yui.Selector.SelectByCrossingPolygon<DBText>(collectionP,out ObjectIdCollection output, out PromptSelectionResult prompt))
                    {
                        // Counts matching texts, not fields: a CUV text plus a lot text give 2,
                        // only a CUV text gives 1, and two CUV texts also give 2, with the later
                        // one in selection order overwriting textoCUV. The count is then used
                        // directly as the ACI index of the hatch color. A field with no text found
                        // is written as an empty string.
                        short lstCount = 0;
                        foreach (ObjectId item in output)
                        {
                            DBText tag = Nameless.Libraries.HoukagoTeaTime.Mio.Summoner.Entity<DBText>(item);
                            if (tag.Layer == LAYER_CUVS)
                            {
                                textoCUV = tag.TextString;
                                lstCount++;
                            }
                            else if (tag.Layer == LAYER_NUM_LOTES)
                            {
                                textoLOTE = tag.TextString;
                                lstCount++;
                            }
                        }

                        // Renderizacion del area capturada
                        collectionFinal.Add(Drawer.SolidHatch(120, Vector3d.ZAxis, Color.FromColorIndex(ColorMethod.ByAci, lstCount), "", outputPl.ObjectId));

                        Dictionary<string, object> recordData = new Dictionary<string, object>();
                        recordData.Add("CUV", textoCUV);
                        recordData.Add("NUM_LOTE", textoLOTE);

                        Map.Utility mapUtil = new Map.Utility(DWG); 
                        // If this write fails the command returns before the hatch is moved, so
                        // the hatch stays on whatever layer Drawer.SolidHatch gave it.
                        if (!mapUtil.UpdateODRecordToEntity(LAYER_CONSTRUCCIONES, plobjId, recordData))
                        {
                            ed.WriteMessage("\nError: " + mapUtil.ErrorMsg);
                            return;
                        }

                        foreach (KeyValuePair<string ,object> kvp in recordData)
                        {
                            ed.WriteMessage("\nCampo: {0} -> Valor: {1}", kvp.Key, kvp.Value);
                        }
                    }
                    else
                    {
                        // Renderizacion del area capturada
                        if (prompt.Status == PromptStatus.Error)
                            collectionFinal.Add(Drawer.SolidHatch(120, Vector3d.ZAxis, Color.FromColorIndex(ColorMethod.ByAci, 202), "", outputPl.ObjectId));

                    }

                    // Moves the new hatches to the building result layer.
                    AutoCADLayer.UpdateLayer(collectionFinal, vivLayer);

                }
                
            }

        }

        /// <summary>
        /// NoUndoMarker keeps this command from adding its own undo mark. Validation is switched on
        /// after the run and kept in the drawing, so it applies to later runs of BPolyCMD.
        /// </summary>
        [CommandMethod("CREAR_LOTES", CommandFlags.NoUndoMarker)]
        public void Boundary()
        {
            // Each run replaces BoundaryP with a new BoundaryPoly, so the field holds only the
            // object from the latest run.
            BoundaryP = new BoundaryPoly();
            BoundaryP.BPolyCMD();
            if (!BoundaryP.EnableValidation) BoundaryP.EnableValidation = true;
        }
        #region USO de la capa de Lotes

        /// <summary>
        /// Ejecuta un ZOOM a la extensión del dibujo y, al terminar,
        /// encadena el comando 4MANZANAS
        /// </summary>
        public void DetectaMANZANAS()
        {
            Editor ed = DWG.Editor;
            // SendStringToExecute only queues the zoom to run after this method returns, so the
            // follow-up command is started from the CommandEnded handler, which must be attached
            // before queuing.
            DWG.CommandEnded += new CommandEventHandler(ActualizaMANZANASHandler);
            // ZOOM followed by e zooms to the drawing extents, so the whole drawing is in view
            // when the block command runs.
            DWG.SendStringToExecute("ZOOM\re\r", true, false, true);

        }
       
        /// <summary>
        /// Manejador que secuencializa el evento de envio
        /// de texto al documento y subsane el problema de
        /// comandos asincronos al zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActualizaMANZANASHandler(object sender, CommandEventArgs e)
        {
            // CommandEnded fires for every command; only the end of a ZOOM queues 4MANZANAS, and
            // the trailing space acts as Enter.
            if (e.GlobalCommandName == "ZOOM")
            {
                
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("4MANZANAS ", true, false, true);

            }

        }

        /// <summary>
        /// Ejecuta un ZOOM a la extensión del dibujo y, al terminar,
        /// encadena el comando 4LOTES
        /// </summary>
        public void DetectaLOTES()
        {
            Editor ed = DWG.Editor;
            DWG.CommandEnded += new CommandEventHandler(ActualizaLOTESHandler);
            DWG.SendStringToExecute("ZOOM\re\r", true, false, true);

        }
       

        /// <summary>
        /// Manejador que secuencializa el evento de envio
        /// de texto al documento y subsane el problema de
        /// comandos asincronos al zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActualizaLOTESHandler(object sender, CommandEventArgs e)
        {
            // Same pattern as ActualizaMANZANASHandler, queuing 4LOTES instead.
            if (e.GlobalCommandName == "ZOOM")
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("4LOTES ", true, false, true);
            }

        }

        #endregion

        #region USO de la capa de CUVS
        /// <summary>
        /// Ejecuta un ZOOM a la extensión del dibujo y, al terminar,
        /// encadena el comando 4CUVS
        /// </summary>
        public void DetectaCUVS()
        {
            Editor ed = DWG.Editor;
            DWG.CommandEnded += new CommandEventHandler(ActualizaCUVSHandler);
            DWG.SendStringToExecute("ZOOM\re\r", true, false, true);

        }

        /// <summary>
        /// Manejador que secuencializa el evento de envio
        /// de texto al documento y subsane el problema de
        /// comandos asincronos al zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActualizaCUVSHandler(object sender, CommandEventArgs e)
        {
            // Same pattern as ActualizaMANZANASHandler, queuing 4CUVS instead.
            if (e.GlobalCommandName == "ZOOM")
            {
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("4CUVS ", true, false, true);
            }
        }

        #endregion

        #region Actualizacion de numero de manzanas


        /// <summary>
        /// Runs after DetectaMANZANAS's zoom to extents. Every block outline returned by the
        /// filtered selection goes to ProcesaPolilineaSimple with 1 and true, with no layer
        /// freezing, per-block zoom or result check.
        /// </summary>
        [CommandMethod("4MANZANAS", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void ActualizaMANZANASAnterior()
        {
            // Detaching first prevents a loop: this command ends with its own ZOOM P, which would
            // otherwise reach the handler and start 4MANZANAS again.
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaMANZANASHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_MANZANAS);
            // Uses the Selector.Entities overload with no prompt text; a failed selection skips
            // processing but still queues the ZOOM P.
            if (Selector.Entities(FilterManzanasPolylines, out List<Entity> loteSelEntities))
            {
                int cnt = 0;

                foreach (Entity loteSelEntity in loteSelEntities)
                {

                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_manz = LAYER_MANZANAS;
                    string driverLayerName_manz = LAYER_NUM_MANZANAS;
                    string fieldName_manz = "NUM_MANZANA";
                    ProcesaPolilineaSimple(lotePol, layerName_manz, driverLayerName_manz, fieldName_manz, 1, true);

                    cnt++;

                }

            }

            // ZOOM P returns to the view in use before the extents zoom queued by DetectaMANZANAS.
            DWG.SendStringToExecute("ZOOM\rP\r", true, false, true);
        }

        /// <summary>
        /// Batch block-number capture, run per selected block outline. When the number returned by
        /// ProcesaPolilineaSimple equals NUM_MANZANA in the block's record, the block counts as
        /// confirmed. Its number is then copied into every lot polyline crossing its outline, and
        /// hatches found there are erased.
        /// </summary>
        [CommandMethod("CAPTURA_NUMS_MANZANAS", CommandFlags.Modal)]
        public void ActualizaMANZANAS()
        {
            // Detaching here too keeps a handler left by an earlier DetectaMANZANAS from starting
            // 4MANZANAS when a later ZOOM command ends.
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaMANZANASHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_MANZANAS);
            // The current view is saved before the per-block zooms and set back at the end, also
            // when the selection is cancelled.
            ViewTableRecord vtr = ed.GetCurrentView();
            long cntOk = 0;
            long cntAll = 0;
            if (Selector.Entities("Selecciona las Manzanas a las que se les capturara su número:", FilterManzanasPolylines, out List<Entity> loteSelEntities))
            {
                AutoCADLayer currLayer = AutoCADLayer.GetCurrentLayer();
                Dictionary<string, LayerStatus> state = new Dictionary<string, LayerStatus>();
                List<string> listOfFreezeLayers, listOfLayers = new List<string>(), listOfEntitiesToEdit = new List<string>();

                listOfLayers.Add(LAYER_NUM_MANZANAS);
                listOfEntitiesToEdit.Add(LAYER_MANZANAS);

                listOfEntitiesToEdit.Add(LAYER_LOTES);

                // Freezes every layer except the block-number, block, lot, block status and lot
                // status layers and makes the block layer current. Their earlier states are saved
                // into state, and the UpdateStatus call after the loop restores them.
                ManejoCapas(LAYER_NUM_MANZANAS, LAYER_MANZANAS, state, out listOfFreezeLayers);
                // Regenerates so the frozen layers leave the display before the first zoom.
                ed.Regen();
                foreach (Entity loteSelEntity in loteSelEntities)
                {
                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_manz = LAYER_MANZANAS;
                    string driverLayerName_manz = LAYER_NUM_MANZANAS;
                    string fieldName_manz = "NUM_MANZANA";

                    Point2d loteMinPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MinPoint);
                    Point2d loteMaxPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MaxPoint);
                    // AutoCAD polygon selections only see what the current view shows, so each
                    // block is zoomed to before its texts and lots are searched.
                    Zoom.ByWindow(new ZoomWindow(loteMinPoint, loteMaxPoint), 2);

                    // cntAll counts every processed block, confirmed or not.
                    string resultNumbMan = ProcesaPolilineaSimple(lotePol, layerName_manz, driverLayerName_manz, fieldName_manz, 1, true);
                    cntAll++;

                    Map.Utility mapUtil = new Map.Utility(DWG);
                    // A block is confirmed only when ProcesaPolilineaSimple returned a number, the
                    // block's record can be read, and its NUM_MANZANA equals that number; the
                    // record must hold a NUM_MANZANA field or the indexer throws.
                    if (resultNumbMan != null && mapUtil.RetrieveODRecordFromEntity(LAYER_MANZANAS, lotePol.ObjectId, out Dictionary<string, object> retrievedRecordData) && resultNumbMan == (string)retrievedRecordData["NUM_MANZANA"])
                    {
                        cntOk++;
                        Point3dCollection pollPoints = PointTools.ExtractPolylineVertices(lotePol);
                        // The filter admits polylines and hatches on the lot layer and the lot
                        // status layer.
                        EntityType[] entityTypesArray = { EntityType.Polyline, EntityType.Hatch };
                        List<EntityType> entityTypes = entityTypesArray.ToList();
                        List<string> layersList = new List<string> { LAYER_LOTES, LAYER_RESULTADO_LOTES };

                        // Blocks are searched with a crossing polygon on their own vertices, so a
                        // lot that only touches or overlaps the block edge is included too.
                        if (EntityFilter.TryFilterCreation(entityTypes, layersList, out SelectionFilter filter) &&
                            Selector.SelectByCrossingPolygon(pollPoints, filter, out ObjectIdCollection output, out PromptSelectionResult prompt))
                        {
                            int index = 0;
                            ObjectIdCollection collectionFinal = new ObjectIdCollection();
                            foreach (Entity ent in Summoner.Entities(output))
                            {
                                // Each polyline found gets NUM_MANZANA written through
                                // UpdateODRecordToEntity with LAYER_LOTES, whichever of the two
                                // layers it lies on; a failed write is reported and the loop goes
                                // on.
                                if (ent is Polyline loteEnManz)
                                {
                                    layerName_manz = LAYER_LOTES;
                                    driverLayerName_manz = LAYER_NUM_LOTES;
                                    fieldName_manz = "NUM_MANZANA";

                                    Dictionary<string, object> recordData = new Dictionary<string, object>();
                                    recordData.Add(fieldName_manz, (string)retrievedRecordData["NUM_MANZANA"]);

                                    if (!mapUtil.UpdateODRecordToEntity(layerName_manz, loteEnManz.ObjectId, recordData))
                                    {
                                        ed.WriteMessage("\nError escribiendo el atributo " + fieldName_manz + " : " +
                                            mapUtil.ErrorMsg);
                                    }
                                }
                                else if (ent is Hatch hatch)
                                {
                                    collectionFinal.Add(hatch.ObjectId);
                                }
                                index++;
                            }
                            // Hatches found inside a confirmed block are erased together once
                            // every polyline has been updated.
                            Drawer.Erase(collectionFinal);
                        }
                    }
                }

                // Layer states are restored before the current layer is reset, because the former
                // current layer may be among the frozen ones and a frozen layer cannot be made
                // current.
                UpdateStatus(listOfFreezeLayers, state);
                AutoCADLayer.SetCurrentLayer(currLayer);

                // Queued, so the regeneration runs after this command returns.
                DWG.SendStringToExecute("REGEN ", true, false, false);
            }
            ed.SetCurrentView(vtr);

            // For example, 10 blocks selected with 7 confirmed report 7 out of 10; a cancelled
            // selection still shows the messages, with 0 out of 0.
            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + cntOk + ", de un total de " + cntAll + ".");
            ed.WriteMessage("Total de elementos procesados con exito : " + cntOk + ", de un total de :" + cntAll + ".");
        }

        #endregion

        /// <summary>
        /// Same as 4MANZANAS but for lot outlines, passing NUM_LOTE and 3 to
        /// ProcesaPolilineaSimple.
        /// </summary>
        [CommandMethod("4LOTES", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void ActualizaLOTESAnterior()
        {
            // Same detach as in 4MANZANAS; without it the closing ZOOM P would queue 4LOTES again.
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaLOTESHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_LOTES);
            if (Selector.Entities(FilterLotesPolylines, out List<Entity> loteSelEntities))
            {
                int cnt = 0;

                foreach (Entity loteSelEntity in loteSelEntities)
                {

                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_manz = LAYER_LOTES;
                    string driverLayerName_manz = LAYER_NUM_LOTES;
                    string fieldName_manz = "NUM_LOTE";
                    ProcesaPolilineaSimple(lotePol, layerName_manz, driverLayerName_manz, fieldName_manz, 3, true);

                    cnt++;

                }

            }

            DWG.SendStringToExecute("ZOOM\rP\r", true, false, true);
        }

        /// <summary>
        /// Batch lot-number capture, shaped like CAPTURA_NUMS_MANZANAS one level down. A confirmed
        /// lot's NUM_LOTE and the NUM_MANZANA from its record are copied to the building outlines
        /// inside an enlarged copy of the lot. Hatches found there are erased.
        /// </summary>
        [CommandMethod("CAPTURA_NUMS_LOTES", CommandFlags.Modal)]
        public void ActualizaLOTES()
        {
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaLOTESHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_LOTES);
            ViewTableRecord vtr = ed.GetCurrentView();
            long cntOk = 0;
            long cntAll = 0;
            if (Selector.Entities("Selecciona los Lotes a los que se les capturara su número:", FilterLotesPolylines, out List<Entity> loteSelEntities))
            {
                AutoCADLayer currLayer = AutoCADLayer.GetCurrentLayer();
                Dictionary<string, LayerStatus> state = new Dictionary<string, LayerStatus>();
                List<string> listOfFreezeLayers, listOfLayers = new List<string>(), listOfEntitiesToEdit = new List<string>();

                listOfLayers.Add(LAYER_NUM_LOTES);
                listOfEntitiesToEdit.Add(LAYER_LOTES);

                listOfEntitiesToEdit.Add(LAYER_CONSTRUCCIONES);

                // Keeps the lot-number, lot, building, lot status and building status layers and
                // freezes the rest, saving their states for the UpdateStatus call after the loop.
                ManejoCapas(LAYER_NUM_LOTES, LAYER_LOTES, state, out listOfFreezeLayers);
                ed.Regen();
                foreach (Entity loteSelEntity in loteSelEntities)
                {
                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_manz = LAYER_LOTES;
                    string driverLayerName_manz = LAYER_NUM_LOTES;
                    string fieldName_manz = "NUM_LOTE";

                    // The outline is edited with EditPolyline, and passed to FlipPolyline only
                    // when Tools2D reports it clockwise, before anything reads its vertices.
                    ConvertGeometry.EditPolyline(lotePol, true, 0.05, 5);
                    ClockwiseDirection initialDir = Tools2D.CheckClockwiseDirection(lotePol);
                    if (initialDir == ClockwiseDirection.Clockwise) ConvertGeometry.FlipPolyline(lotePol, lotePol.Closed);

                    Point2d loteMinPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MinPoint);
                    Point2d loteMaxPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MaxPoint);
                    // A zoom factor of 2.5 is used here, against 2 for blocks and 3 for buildings.
                    Zoom.ByWindow(new ZoomWindow(loteMinPoint, loteMaxPoint), 2.5);

                    string resultNumbMan = ProcesaPolilineaSimple(lotePol, layerName_manz, driverLayerName_manz, fieldName_manz, 1, true);
                    cntAll++;

                    Map.Utility mapUtil = new Map.Utility(DWG);
                    // The record must hold both NUM_LOTE and NUM_MANZANA fields, since both are
                    // read through the indexer for every building found.
                    if (resultNumbMan != null && mapUtil.RetrieveODRecordFromEntity(LAYER_LOTES, lotePol.ObjectId, out Dictionary<string, object> retrievedRecordData) && resultNumbMan == (string)retrievedRecordData["NUM_LOTE"])
                    {
                        cntOk++;
                        Point3dCollection pollPoints = PointTools.ExtractPolylineVertices(lotePol);
                        EntityType[] entityTypesArray = { EntityType.Polyline, EntityType.Hatch };


                        // A window polygon takes only entities lying wholly inside it, so the
                        // outline is enlarged by 8% to keep buildings that touch or sit on the lot
                        // edge. For example, a lot 20 units wide gives a polygon 21.6 units wide.
                        Point3dCollection secondPointsCollection = ScalePl(lotePol, 1.08);
                        List<EntityType> entityTypes = entityTypesArray.ToList();
                        // Buildings are looked for as polylines and hatches on the building layer
                        // and the building status layer.
                        List<string> layersList = new List<string> { LAYER_CONSTRUCCIONES, LAYER_RESULTADO_CONSTRUCCIONES };

                        if (EntityFilter.TryFilterCreation(entityTypes, layersList, out SelectionFilter filter)){
                            if (Selector.SelectByWindowPolygon(secondPointsCollection, filter, out ObjectIdCollection output, out PromptSelectionResult prompt))
                            {
                                int index = 0;
                                ObjectIdCollection collectionFinal = new ObjectIdCollection();
                                foreach (Entity ent in Summoner.Entities(output))
                                {
                                    
                                    // Each building polyline gets NUM_LOTE and NUM_MANZANA copied
                                    // from the lot's record through UpdateODRecordToEntity with
                                    // the building layer; a failed write is reported and the loop
                                    // goes on.
                                    if (ent is Polyline vivienda)
                                    {
                                        layerName_manz = LAYER_CONSTRUCCIONES;
                                        driverLayerName_manz = LAYER_CUVS;
                                        fieldName_manz = "NUM_LOTE";

                                        Dictionary<string, object> recordData = new Dictionary<string, object>();
                                        recordData.Add(fieldName_manz, (string)retrievedRecordData["NUM_LOTE"]);
                                        recordData.Add("NUM_MANZANA", (string)retrievedRecordData["NUM_MANZANA"]);

                                        if (!mapUtil.UpdateODRecordToEntity(layerName_manz, vivienda.ObjectId, recordData))
                                        {
                                            ed.WriteMessage("\nError escribiendo los atributos " + fieldName_manz + " , NUM_MANZANA : " +
                                                mapUtil.ErrorMsg);
                                        }
                                    }
                                    else if (ent is Hatch hatch)
                                    {
                                        collectionFinal.Add(hatch.ObjectId);

                                    }
                                    index++;
                                }
                                // Hatches found inside a confirmed lot are erased after every
                                // building has been updated.
                                Drawer.Erase(collectionFinal);
                            }
                        }
                        
                    }
                }

                // As in block capture, layer states are restored before the former current layer
                // is set again.
                UpdateStatus(listOfFreezeLayers, state);
                AutoCADLayer.SetCurrentLayer(currLayer);

                DWG.SendStringToExecute("REGEN ", true, false, false);
            }
            ed.SetCurrentView(vtr);

            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + cntOk + ", de un total de " + cntAll + ".");
            ed.WriteMessage("Total de elementos procesados con exito : " + cntOk + ", de un total de :" + cntAll + ".");
        }

        /// <summary>
        /// Returns the vertices of the lot outline scaled by factor about the point
        /// PointTools.GetMidPoint gives for it, leaving the stored polyline as it was.
        /// </summary>
        private Point3dCollection ScalePl(Polyline lote, double factor)
        {
            //Retrieve polyline information
            Point3dCollection pollPoints = new Point3dCollection();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction loteTrans = db.TransactionManager.StartTransaction())
            {
                // Opened for write inside a local transaction so it can be transformed; the
                // transaction is never committed, so disposing it aborts the scaling and the
                // drawing keeps the original outline.
                Polyline workLote = lote.ObjectId.GetObject(OpenMode.ForWrite) as Polyline;
                workLote.TransformBy(Matrix3d.Scaling(factor, PointTools.GetMidPoint(lote)));

                // Vertices are read while the transformed geometry is still open, which is why
                // this happens inside the using block.
                pollPoints = PointTools.ExtractPolylineVertices(workLote);
            }

            return pollPoints;
        }

        /// <summary>
        /// Per-level variant of lot capture: buildings are searched as polylines on each
        /// SMB_CONSTRUCCIONES_&lt;level&gt; layer built from Niveles, no status hatches are erased,
        /// and layers are frozen through ManejoCapas_VV.
        /// </summary>
        [CommandMethod("CAPTURA_NUMS_LOTES_VV", CommandFlags.Modal)]
        public void ActualizaLOTES_VV()
        {
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaLOTESHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_LOTES);
            ViewTableRecord vtr = ed.GetCurrentView();
            long cntOk = 0;
            long cntAll = 0;
            if (Selector.Entities("Selecciona los Lotes a los que se les capturara su número:", FilterLotesPolylines, out List<Entity> loteSelEntities))
            {
                AutoCADLayer currLayer = AutoCADLayer.GetCurrentLayer();
                Dictionary<string, LayerStatus> state = new Dictionary<string, LayerStatus>();
                List<string> listOfFreezeLayers, listOfLayers = new List<string>(), listOfEntitiesToEdit = new List<string>();

                listOfLayers.Add(LAYER_NUM_LOTES);
                listOfEntitiesToEdit.Add(LAYER_LOTES);

                listOfEntitiesToEdit.Add(LAYER_CONSTRUCCIONES);

                ManejoCapas_VV(LAYER_NUM_LOTES, LAYER_LOTES, state, out listOfFreezeLayers);
                ed.Regen();
                foreach (Entity loteSelEntity in loteSelEntities)
                {
                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_manz = LAYER_LOTES;
                    string driverLayerName_manz = LAYER_NUM_LOTES;
                    string fieldName_manz = "NUM_LOTE";

                    ConvertGeometry.EditPolyline(lotePol, true, 0.05, 5);
                    ClockwiseDirection initialDir = Tools2D.CheckClockwiseDirection(lotePol);
                    if (initialDir == ClockwiseDirection.Clockwise) ConvertGeometry.FlipPolyline(lotePol, lotePol.Closed);

                    Point2d loteMinPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MinPoint);
                    Point2d loteMaxPoint = PointTools.Point3Dto2D(loteSelEntity.GeometricExtents.MaxPoint);
                    Zoom.ByWindow(new ZoomWindow(loteMinPoint, loteMaxPoint), 2.5);

                    string resultNumbMan = ProcesaPolilineaSimple(lotePol, layerName_manz, driverLayerName_manz, fieldName_manz, 1, true);
                    cntAll++;

                    Map.Utility mapUtil = new Map.Utility(DWG);
                    // A lot is confirmed when its record can be read and its NUM_LOTE equals the
                    // number ProcesaPolilineaSimple returned.
                    if (mapUtil.RetrieveODRecordFromEntity(LAYER_LOTES, lotePol.ObjectId, out Dictionary<string, object> retrievedRecordData) && resultNumbMan == (string)retrievedRecordData["NUM_LOTE"])
                    {
                        cntOk++;
                        EntityType[] entityTypesArray = { EntityType.Polyline };


                        Point3dCollection secondPointsCollection = ScalePl(lotePol, 1.08);
                        List<EntityType> entityTypes = entityTypesArray.ToList();
                        List<string> layersList = new List<string>();
                        // One layer per entry of Niveles, from SMB_CONSTRUCCIONES_S3 to
                        // SMB_CONSTRUCCIONES_P30, 34 in all.
                        for(int i = 0; i < Niveles.Length; i++)
                        {
                            layersList.Add("SMB_CONSTRUCCIONES_" + Niveles[i]);
                        }

                        if (EntityFilter.TryFilterCreation(entityTypes, layersList, out SelectionFilter filter))
                        {
                            if (Selector.SelectByWindowPolygon(secondPointsCollection, filter, out ObjectIdCollection output, out PromptSelectionResult prompt))
                            {
                                int index = 0;
                                foreach (Entity ent in Summoner.Entities(output))
                                {

                                    if (ent is Polyline vivienda)
                                    {
                                        layerName_manz = LAYER_CONSTRUCCIONES;
                                        driverLayerName_manz = LAYER_CUVS;
                                        fieldName_manz = "NUM_LOTE";

                                        Dictionary<string, object> recordData = new Dictionary<string, object>();
                                        recordData.Add(fieldName_manz, (string)retrievedRecordData["NUM_LOTE"]);
                                        recordData.Add("NUM_MANZANA", (string)retrievedRecordData["NUM_MANZANA"]);

                                        if (!mapUtil.UpdateODRecordToEntity(layerName_manz, vivienda.ObjectId, recordData))
                                        {
                                            ed.WriteMessage("\nError escribiendo los atributos " + fieldName_manz + " , NUM_MANZANA : " +
                                                mapUtil.ErrorMsg);
                                        }
                                    }
                                    index++;
                                }
                            }
                        }

                    }
                }

                UpdateStatus(listOfFreezeLayers, state);
                AutoCADLayer.SetCurrentLayer(currLayer);

                DWG.SendStringToExecute("REGEN ", true, false, false);
            }
            ed.SetCurrentView(vtr);

            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + cntOk + ", de un total de " + cntAll + ".");
            ed.WriteMessage("Total de elementos procesados con exito : " + cntOk + ", de un total de :" + cntAll + ".");
        }


        /// <summary>
        /// AutoCAD Command to manually change
        /// the number of a lote
        /// </summary>
        [CommandMethod("ACTUALIZA_LOTE")]
        public void ActualizaLOTE()
        {
            // Manual lot-number update: each selected lot outline goes to ProcesaPolilineaSimple
            // with 3 and true, with no layer freezing, no zoom and no check of the result against
            // the record.
            layer = new AutoCADLayer(LAYER_RESULTADO_LOTES);

            // Recuperamos la entidad que dispara el evento
            if (Selector.Entities("Selecciona los elementos de la capa " + LAYER_LOTES +
                " para actualizar sus datos", FilterLotesPolylines, out List<Entity> loteSelEntities))
            {
                foreach (Entity loteSelEntity in loteSelEntities)
                {
                    Polyline lotePol = Caster.Cast<Polyline>(loteSelEntity);
                    string layerName_lote = LAYER_LOTES;
                    string driverLayerName_lote = LAYER_NUM_LOTES;
                    string fieldName_lote = "NUM_LOTE";
                    ProcesaPolilineaSimple(lotePol, layerName_lote, driverLayerName_lote, fieldName_lote, 3, true);
                }

            }
        }

        #region PRUEBAS DE NUEVA LIBRERIA DE CAPA

        /// <summary>
        /// Same as 4MANZANAS but for building outlines, each handed to ProcesaPolilinea, whose
        /// result is not used here.
        /// </summary>
        [CommandMethod("4CUVS", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void ActualizaCUVSAnterior()
        {
            // Same detach as in 4MANZANAS; without it the closing ZOOM P would queue 4CUVS again.
            Application.DocumentManager.MdiActiveDocument.CommandEnded -= ActualizaCUVSHandler;
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_CONSTRUCCIONES);
            if (Selector.Entities(FilterConstrucciones, out List<Entity> viviendaSelEntities))
            {
                
                foreach (Entity viviendaSelEntity in viviendaSelEntities)
                {
                    
                    Polyline viviendaPol = Caster.Cast<Polyline>(viviendaSelEntity);
                    ProcesaPolilinea(viviendaPol);
                }

            }
            DWG.SendStringToExecute("ZOOM\rP\r", true, false, true);
        }

        /// <summary>
        /// AutoCAD Command to Capture the
        /// CUVs that are inside a "vivienda"
        /// polygon object
        /// </summary>
        [CommandMethod("CAPTURA_CUVS", CommandFlags.Modal)]
        public void ActualizaCUVS()
        {
            Editor ed = DWG.Editor;
            layer = new AutoCADLayer(LAYER_RESULTADO_CONSTRUCCIONES);
            ViewTableRecord vtr = ed.GetCurrentView();
            long cntOk = 0;
            long cntFail = 0;
            long cntAll = 0;
            // Recuperamos la entidad que dispara el evento
            if (Selector.Entities("Selecciona las viviendas (construcciones) a las que se les capturara su CUV:", FilterConstrucciones, out List<Entity> pvSelEntities))
            {
                AutoCADLayer currLayer = AutoCADLayer.GetCurrentLayer();
                Dictionary<string, LayerStatus> state = new Dictionary<string, LayerStatus>();
                List<string> listOfFreezeLayers, listOfLayers = new List<string>(), listOfEntitiesToEdit = new List<string>();

                listOfLayers.Add(LAYER_CUVS);
                listOfEntitiesToEdit.Add(LAYER_CONSTRUCCIONES);

                // Keeps the CUV, building and building status layers and freezes the rest, saving
                // their states for the UpdateStatus call after the loop.
                ManejoCapas(LAYER_CUVS, LAYER_CONSTRUCCIONES, state, out listOfFreezeLayers);
                ed.Regen();
                foreach (Entity viviendaSelEntity in pvSelEntities)
                {
                    cntAll++;
                    Polyline viviendaPol = Caster.Cast<Polyline>(viviendaSelEntity);
                    // Outlines are prepared as in lot capture: edited, flipped when reported
                    // clockwise, then zoomed to with a factor of 3.
                    ConvertGeometry.EditPolyline(viviendaPol, true, 0.05, 5);
                    ClockwiseDirection initialDir = Tools2D.CheckClockwiseDirection(viviendaPol);
                    if (initialDir == ClockwiseDirection.Clockwise) ConvertGeometry.FlipPolyline(viviendaPol, viviendaPol.Closed);

                    Point2d viviendaMinPoint = PointTools.Point3Dto2D(viviendaSelEntity.GeometricExtents.MinPoint);
                    Point2d viviendaMaxPoint = PointTools.Point3Dto2D(viviendaSelEntity.GeometricExtents.MaxPoint);
                    Zoom.ByWindow(new ZoomWindow(viviendaMinPoint, viviendaMaxPoint), 3);

                    // cntOk counts buildings for which ProcesaPolilinea returned true; for
                    // example, 12 selected with 9 true report 9 out of 12.
                    if (ProcesaPolilinea(viviendaPol))
                        cntOk++;
                    else
                        cntFail++;
                }

                UpdateStatus(listOfFreezeLayers, state);
                AutoCADLayer.SetCurrentLayer(currLayer);

                DWG.SendStringToExecute("REGEN ", true, false, false);
            }
            ed.SetCurrentView(vtr);

            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + cntOk +", de un total de " + cntAll + ".");
            ed.WriteMessage("Total de elementos procesados con exito : " + cntOk + ", de un total de :" + cntAll + ".");
        }

        /// <summary>
        /// Per-level variant of CUV capture: only polylines on the SMB_CONSTRUCCIONES_&lt;level&gt;
        /// layers can be selected, and layers are frozen through ManejoCapas_VV.
        /// </summary>
        [CommandMethod("CAPTURA_CUVS_VV", CommandFlags.Modal)]
        public void ActualizaCUVS_VV()
        {
            Editor ed = DWG.Editor;
            ViewTableRecord vtr = ed.GetCurrentView();
            long cntOk = 0;
            long cntFail = 0;
            long cntAll = 0;

            // Preparando datos para filtrado
            EntityType[] entityTypesArray = { EntityType.Polyline };
            List<EntityType> entityTypes = entityTypesArray.ToList();
            List<string> layersList = new List<string>();
            for (int i = 0; i < Niveles.Length; i++)
            {
                layersList.Add("SMB_CONSTRUCCIONES_" + Niveles[i]);
            }

            // The filter must be created before the user is prompted; if creation fails nothing is
            // selected and the totals show 0 out of 0.
            if (EntityFilter.TryFilterCreation(entityTypes, layersList, out SelectionFilter filter) &&
                Selector.Entities("Selecciona las viviendas (construcciones) a las que se les capturara su CUV:", filter, out List<Entity> pvSelEntities)) {
                AutoCADLayer currLayer = AutoCADLayer.GetCurrentLayer();
                Dictionary<string, LayerStatus> state = new Dictionary<string, LayerStatus>();
                List<string> listOfFreezeLayers, listOfLayers = new List<string>();
                listOfLayers.Clear();
                for (int i = 0; i < Niveles.Length; i++)
                {
                    listOfLayers.Add("SMB_CUV_" + Niveles[i]);
                }

                // Niveles del SMB para la edicion
                List<string> listOfEntitiesToEdit = new List<string>();
                listOfEntitiesToEdit.Clear();
                for (int i = 0; i < Niveles.Length; i++)
                {
                    listOfEntitiesToEdit.Add("SMB_CONSTRUCCIONES_" + Niveles[i]);
                }
                
                // With the building layer as the polygon layer, ManejoCapas_VV keeps the CUV and
                // building layers plus each per-level status and CUV layer unfrozen.
                ManejoCapas_VV(LAYER_CUVS, LAYER_CONSTRUCCIONES, state, out listOfFreezeLayers);

                ed.Regen();
                foreach (Entity viviendaSelEntity in pvSelEntities)
                {
                    cntAll++;
                    Polyline viviendaPol = Caster.Cast<Polyline>(viviendaSelEntity);
                    ConvertGeometry.EditPolyline(viviendaPol, true, 0.05, 5);
                    ClockwiseDirection initialDir = Tools2D.CheckClockwiseDirection(viviendaPol);
                    if (initialDir == ClockwiseDirection.Clockwise) ConvertGeometry.FlipPolyline(viviendaPol, viviendaPol.Closed);

                    Point2d viviendaMinPoint = PointTools.Point3Dto2D(viviendaSelEntity.GeometricExtents.MinPoint);
                    Point2d viviendaMaxPoint = PointTools.Point3Dto2D(viviendaSelEntity.GeometricExtents.MaxPoint);
                    Zoom.ByWindow(new ZoomWindow(viviendaMinPoint, viviendaMaxPoint), 3);

                    if (ProcesaPolilinea(viviendaPol))
                        cntOk++;
                    else
                        cntFail++;
                }

                UpdateStatus(listOfFreezeLayers, state);
                AutoCADLayer.SetCurrentLayer(currLayer);

                DWG.SendStringToExecute("REGEN ", true, false, false);
            }
            ed.SetCurrentView(vtr);

            Application.ShowAlertDialog("Total de elementos procesados exitosamente : " + cntOk + ", de un total de " + cntAll + ".");
            ed.WriteMessage("Total de elementos procesados con exito : " + cntOk + ", de un total de :" + cntAll + ".");
        }

        

        #endregion

        #region COMANDOS AUXILIARES

        /// <summary>
        /// Diagnostic command: prints the picked polyline's orientation and vertices before and
        /// after FlipPolyline, so the effect of a flip can be checked by eye.
        /// </summary>
        [CommandMethod("FlipPolyline")]
        public void FlipIt()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (Selector.Entity<Polyline>("Selecciona la poli-línea a invertir su geometría", out Polyline pol))
            {
                ed.WriteMessage("\nSentido: {0}, Puntos en orden inicial:\n{1}",
                    Tools2D.CheckClockwiseDirection(pol), PointTools.PrintPoints(PointTools.ExtractPolylineVertices(pol), 5));
            
                // true is passed whether or not the polyline is closed, unlike the capture
                // commands, which pass its Closed flag.
                ConvertGeometry.FlipPolyline(pol, true);

                ed.WriteMessage("\nSentido: {0}, Nuevo orden de puntos:\n{1}",
                    Tools2D.CheckClockwiseDirection(pol), PointTools.PrintPoints(PointTools.ExtractPolylineVertices(pol), 5));
            
            }

        }

        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Saves the frozen, hidden, locked and off flags of the named layers into
        /// statusCapasOriginales within one transaction run by TransactionMoment; names not found
        /// in the layer table are ignored.
        /// </summary>
        public static void ReadStatus(List<string> listOfLayerNames, Dictionary<string, LayerStatus> statusCapasOriginales) {
            try
            {
                // The lambda receives the arguments of Run as an object array, so data[0] and
                // data[1] are the list and dictionary passed to Run below, in that order.
                TransactionMoment<object, EmptyMio> moment = new TransactionMoment<object, EmptyMio>(
                    (currentDoc, tr, data) => ReadLayerStatusTransaction(currentDoc, tr, (List<string>)data[0], (Dictionary<string, LayerStatus>)data[1]),
                        "Failed to Update Status");
                moment.Run(listOfLayerNames, statusCapasOriginales);
            }
            catch (RomioException ex)
            {
                // Every failure leaves as a RomioException: one raised by the run is rewrapped
                // with its inner exception's message, others with a fixed message.
                throw new RomioException(ex.InnerException.Message, ex);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
            catch (System.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
        }

        /// <summary>
        /// Writes the saved flags back to the named layers in one transaction; each listed name
        /// that exists as a layer needs an entry in statusCapasOriginales, or the indexer throws
        /// and the failure comes out as a RomioException.
        /// </summary>
        public static void UpdateStatus(List<string> listOfLayerNames, Dictionary<string, LayerStatus> statusCapasOriginales)
        {
            try
            {
                TransactionMoment<object, EmptyMio> moment = new TransactionMoment<object, EmptyMio>(
                    (currentDoc, tr, data) => UpdateLayerStatusTransaction(currentDoc, tr, (List<string>)data[0], (Dictionary<string, LayerStatus>)data[1]),
                        "Failed to Update Status");
                moment.Run(listOfLayerNames, statusCapasOriginales);
            }
            catch (RomioException ex)
            {
                throw new RomioException(ex.InnerException.Message, ex);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
            catch (System.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
        }

        /// <summary>
        /// Sets the color of one hatch in its own transaction; for an id that is not a Hatch the as
        /// cast gives null, the assignment throws, and the caller gets a RomioException.
        /// </summary>
        public static void UpdateColor(ObjectId ent, Color color)
        {
            try
            {
                TransactionMoment<object, EmptyMio> moment = new TransactionMoment<object, EmptyMio>(
                    (currentDoc, tr, data) => UpdateColorTransaction(currentDoc, tr, (ObjectId)data[0], (Color)data[1]),
                        "Failed to Update Status");
                moment.Run(ent, color);
            }
            catch (RomioException ex)
            {
                throw new RomioException(ex.InnerException.Message, ex);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
            catch (System.Exception ex)
            {
                throw new RomioException("Failed to Update Status", ex);
            }
        }

        private static EmptyMio ReadLayerStatusTransaction(Document currentDoc, Transaction tr, params Object[] data)
        {
            List<string> listOfLayerNames = (List<string>)data[0];
            Dictionary<string, LayerStatus> statusCapasOriginales = (Dictionary<string, LayerStatus>)data[1];

            // Walks the whole layer table instead of looking names up, so listed names with no
            // layer are skipped without error.
            var lyrTable = (LayerTable)currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead);

            LayerTableRecord lyrTableRec;
            LayerStatus original;

            foreach (var layerId in lyrTable)
            {
                original = new LayerStatus();
                lyrTableRec = (LayerTableRecord)layerId.GetObject(OpenMode.ForRead);

                if (listOfLayerNames.Contains(lyrTableRec.Name))
                {
                    original.IsFrozen = lyrTableRec.IsFrozen;
                    original.IsHidden = lyrTableRec.IsHidden;
                    original.IsLocked = lyrTableRec.IsLocked;
                    original.IsOff = lyrTableRec.IsOff;

                    // Add throws on a repeated name, so the dictionary must not already hold any
                    // of these layers; each command passes a new one per run.
                    statusCapasOriginales.Add(lyrTableRec.Name, original);
                }
            }

            return new EmptyMio();
        }

        private static EmptyMio UpdateLayerStatusTransaction(Document currentDoc, Transaction tr, params Object[] data)
        {
            List<string> listOfLayerNames = (List<string>)data[0];
            Dictionary<string, LayerStatus> statusCapasOriginales = (Dictionary<string, LayerStatus>)data[1];

            var lyrTable = (LayerTable)currentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead);

            LayerTableRecord lyrTableRec;

            foreach (var layerId in lyrTable)
            {
                lyrTableRec = (LayerTableRecord)layerId.GetObject(OpenMode.ForRead);

                if (listOfLayerNames.Contains(lyrTableRec.Name))
                {
                    // Only the listed layers are upgraded to write; the rest of the table stays
                    // open for read.
                    lyrTableRec.UpgradeOpen();
                    lyrTableRec.IsFrozen = statusCapasOriginales[lyrTableRec.Name].IsFrozen;
                    lyrTableRec.IsHidden = statusCapasOriginales[lyrTableRec.Name].IsHidden;
                    lyrTableRec.IsLocked = statusCapasOriginales[lyrTableRec.Name].IsLocked;
                    lyrTableRec.IsOff = statusCapasOriginales[lyrTableRec.Name].IsOff;
                }
            }

            return new EmptyMio();
        }

        private static EmptyMio UpdateColorTransaction(Document currentDoc, Transaction tr, params Object[] data)
        {
            ObjectId ent = (ObjectId)data[0];
            Color color = (Color)data[1];

            DBObject obj = tr.GetObject(ent, OpenMode.ForWrite);
            Hatch superficie = obj as Hatch;
            superficie.Color = color;

            return new EmptyMio();
        }

        /// <summary>
        /// Deshabilita las capas auxiliares que provocan visualización clutter sobre todo en los archivos
        /// cuyo CUV no se ha completado
        /// </summary>
        private static void ManejoCapas(string CapaTexto, string CapaPoligono, Dictionary<string, LayerStatus> capasOriginales, out List<string> freezeLayers)
        {
            List<string> listOfLayers = new List<string>();
            // Starts from every layer AutoCADLayer.ListLayers returns and removes the ones the
            // task needs; whatever remains is frozen, and the removed ones are gathered in
            // listOfLayers.
            freezeLayers = AutoCADLayer.ListLayers();

            // Remove returns false for an absent name, so a missing layer is still added to
            // listOfLayers and passed on.
            freezeLayers.Remove(CapaTexto);
            listOfLayers.Add(CapaTexto);

            freezeLayers.Remove(CapaPoligono);
            listOfLayers.Add(CapaPoligono);


            List<string> listOfLayers_temp = new List<string>();
            Dictionary<string, LayerStatus> state_temp = new Dictionary<string, LayerStatus>();

            // Block capture also needs the lot outlines, the block result layer and the lot result
            // layer, whose hatches inside a confirmed block are erased. Lot capture needs the
            // building outlines, the lot result layer and the building result layer. Any other
            // polygon layer is treated as the building case, which needs only the building result
            // layer.
            if (CapaPoligono == LAYER_MANZANAS)
            {
                freezeLayers.Remove(LAYER_LOTES);
                freezeLayers.Remove(LAYER_RESULTADO_MANZANAS);
                freezeLayers.Remove(LAYER_RESULTADO_LOTES);

                listOfLayers.Add(LAYER_LOTES);
                listOfLayers.Add(LAYER_RESULTADO_MANZANAS);
                listOfLayers.Add(LAYER_RESULTADO_LOTES);
            }
            else
            {
                if (CapaPoligono == LAYER_LOTES)
                {
                    freezeLayers.Remove(LAYER_CONSTRUCCIONES);
                    freezeLayers.Remove(LAYER_RESULTADO_LOTES);
                    freezeLayers.Remove(LAYER_RESULTADO_CONSTRUCCIONES);

                    listOfLayers.Add(LAYER_CONSTRUCCIONES);
                    listOfLayers.Add(LAYER_RESULTADO_LOTES);
                    listOfLayers.Add(LAYER_RESULTADO_CONSTRUCCIONES);
                }
                else 
                {
                    freezeLayers.Remove(LAYER_RESULTADO_CONSTRUCCIONES);
                    listOfLayers.Add(LAYER_RESULTADO_CONSTRUCCIONES);
                }
            }

            // The kept layers get LayerStatus.Functional(); they are not saved in capasOriginales,
            // so the restore after the run does not return them to their earlier state.
            AutoCADLayer.UpdateStatus(listOfLayers, LayerStatus.Functional());
            UpdateStatus(listOfLayers_temp, state_temp);
            // The polygon layer is made current before freezing because AutoCAD cannot freeze the
            // current layer, and the freeze list would otherwise include whatever layer was
            // current.
            AutoCADLayer.SetCurrentLayer(new AutoCADLayer(CapaPoligono));

            // States are read before freezing so the saved values are those from before the
            // command; swapping these two calls would save the frozen state, and the later restore
            // would leave the layers frozen.
            ReadStatus(freezeLayers, capasOriginales);
            AutoCADLayer.UpdateFreezeStatus(freezeLayers, true);
        }

        /// <summary>
        /// Level suffixes appended to layer names such as SMB_CUV_PB or
        /// SMB_CONSTRUCCIONES_STATUS_P12; the 34 entries are shared by every per-level command and
        /// ManejoCapas_VV.
        /// </summary>
        private static string[] Niveles = { "S3","S2","S1","PB","P1","P2","P3","P4","P5","P6","P7","P8","P9","P10","P11","P12","P13","P14","P15","P16","P17","P18","P19","P20","P21","P22","P23","P24","P25","P26","P27","P28","P29","P30" };

        /// <summary>
        /// Per-level counterpart of ManejoCapas, with the same save, freeze and current-layer steps
        /// but different kept layers for each polygon layer.
        /// </summary>
        private static void ManejoCapas_VV(string CapaTexto, string CapaPoligono, Dictionary<string, LayerStatus> capasOriginales, out List<string> freezeLayers)
        {
            // Listado con las capas que se comenzaran a editar
            List<string> listOfLayers = new List<string>();
            freezeLayers = AutoCADLayer.ListLayers();

            // Eliminamos del listado las capas que seran editadas pero 
            // son requeridas para el proceso
            freezeLayers.Remove(CapaTexto);
            listOfLayers.Add(CapaTexto);

            freezeLayers.Remove(CapaPoligono);
            listOfLayers.Add(CapaPoligono);


            // For blocks, the lot layer and the block status layer are kept, but not the lot
            // status layer that ManejoCapas keeps.
            if (CapaPoligono == LAYER_MANZANAS)
            {
                freezeLayers.Remove(LAYER_LOTES);
                freezeLayers.Remove(LAYER_RESULTADO_MANZANAS);

                listOfLayers.Add(LAYER_LOTES);
                listOfLayers.Add(LAYER_RESULTADO_MANZANAS);
            }
            else
            {
                // For lots, all 34 SMB_CONSTRUCCIONES_<level> layers and the lot status layer are
                // kept.
                if (CapaPoligono == LAYER_LOTES)
                {
                    for (int i = 0; i < Niveles.Length; i++)
                    {
                        freezeLayers.Remove("SMB_CONSTRUCCIONES_" + Niveles[i]);
                        listOfLayers.Add("SMB_CONSTRUCCIONES_" + Niveles[i]);
                    }

                    freezeLayers.Remove(LAYER_RESULTADO_LOTES);
                    listOfLayers.Add(LAYER_RESULTADO_LOTES);
                }
                else
                {
                    // Any other polygon layer keeps SMB_CONSTRUCCIONES_STATUS_<level> and
                    // SMB_CUV_<level> for each level, adding 68 names to the kept list.
                    for (int i = 0; i < Niveles.Length; i++)
                    {
                        freezeLayers.Remove("SMB_CONSTRUCCIONES_STATUS_" + Niveles[i]);
                        listOfLayers.Add("SMB_CONSTRUCCIONES_STATUS_" + Niveles[i]);
                        freezeLayers.Remove("SMB_CUV_" + Niveles[i]);
                        listOfLayers.Add("SMB_CUV_" + Niveles[i]);
                    }
                }
            }

            AutoCADLayer.UpdateStatus(listOfLayers, LayerStatus.Functional());
            // Set current before freezing, for the same reason as in ManejoCapas.
            AutoCADLayer.SetCurrentLayer(new AutoCADLayer(CapaPoligono));

            ReadStatus(freezeLayers, capasOriginales);
            AutoCADLayer.UpdateFreezeStatus(freezeLayers, true);
        }

        /// <summary>
        /// Crossing-polygon selection of entities of type T. Each vertex is first printed as
        /// "Punto: index -&gt; Valor: x,y", so a triangle prints indexes 0, 1 and 2. objIds is
        /// always a new collection, left empty when the result is false.
        /// </summary>
        public static bool MySelectByCrossingPolygon<T>(Point3dCollection pts, out ObjectIdCollection objIds) where T : Entity
        {
            bool result = false;
            objIds = new ObjectIdCollection();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            int cnt = 0;
            foreach (Point3d pt in pts)
            {
                ed.WriteMessage("\nPunto: {0} -> Valor: {1}", cnt++, pt.X+","+pt.Y);
            }

            // The filter from EntityFilter.CreateFilter<T> limits the selection to T, and a
            // crossing polygon returns objects both inside and crossing it.
            PromptSelectionResult psr = ed.SelectCrossingPolygon(pts, EntityFilter.CreateFilter<T>());

            // Solo se aceptan selecciones completadas sin error
            // y con al menos un elemento
            if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
            {
                foreach (SelectedObject item in psr.Value)
                {
                    objIds.Add(item.ObjectId);
                }

                result = true;
            }

            return result;
        }
        #endregion
    }
}
