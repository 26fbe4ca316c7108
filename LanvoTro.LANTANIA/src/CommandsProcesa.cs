using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Yui;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Mio.Entities;

namespace LanvoTro.LANTANIA
{
    public partial class Commands
    {
        #region CAPTURA

        /// <summary>
        /// Reads the number of one outline: the text on driverLayerName that crosses it is written
        /// to the outline's object data (table layerName, field fieldName) and returned. With no
        /// text, or more than one, nothing is written and the result is null. When drawStatus, a
        /// hatch over the outline goes to the result layer held in the field 'layer': colour
        /// 'color' when a number was found, 202 when not.
        /// </summary>
        private string ProcesaPolilineaSimple(Polyline outline, string layerName, string driverLayerName, string fieldName, short color, bool drawStatus)
        {
            Editor ed = DWG.Editor;
            string numero = null;
            List<EntityType> entityTypes = new List<EntityType> { EntityType.DBText };
            List<string> layersList = new List<string> { driverLayerName };

            if (EntityFilter.TryFilterCreation(entityTypes, layersList, out SelectionFilter filter) &&
                Selector.SelectByCrossingPolygon(PointTools.ExtractPolylineVertices(outline), filter, out ObjectIdCollection output, out PromptSelectionResult prompt) &&
                output.Count == 1)
            {
                numero = Summoner.Entity<DBText>(output[0]).TextString;

                Dictionary<string, object> recordData = new Dictionary<string, object>();
                recordData.Add(fieldName, numero);

                Map.Utility mapUtil = new Map.Utility(DWG);
                if (!mapUtil.UpdateODRecordToEntity(layerName, outline.ObjectId, recordData))
                {
                    ed.WriteMessage("\nError: " + mapUtil.ErrorMsg);
                }
            }

            if (drawStatus)
            {
                // Renderizacion del area capturada
                ObjectId hatchId = Drawer.SolidHatch(120, Vector3d.ZAxis, Color.FromColorIndex(ColorMethod.ByAci, numero != null ? color : (short)202), "", outline.ObjectId);
                AutoCADLayer.UpdateLayer(new ObjectIdCollection { hatchId }, layer);
            }

            return numero;
        }

        /// <summary>
        /// Reads the CUV of one building. A building on SMB_CONSTRUCCIONES_&lt;level&gt; reads it
        /// from SMB_CUV_&lt;level&gt; and shows its status on SMB_CONSTRUCCIONES_STATUS_&lt;level&gt;;
        /// one on SMB_CONSTRUCCIONES uses SMB_CUV and SMB_CONSTRUCCIONES_STATUS. True when the CUV
        /// read back from the building's object data is the one found.
        /// </summary>
        private bool ProcesaPolilinea(Polyline vivienda)
        {
            string capaCUV = LAYER_CUVS;
            string capaResultado = LAYER_RESULTADO_CONSTRUCCIONES;
            string nivel = Niveles.FirstOrDefault(n => vivienda.Layer == LAYER_CONSTRUCCIONES + "_" + n);
            if (nivel != null)
            {
                capaCUV = LAYER_CUVS + "_" + nivel;
                capaResultado = LAYER_RESULTADO_CONSTRUCCIONES + "_" + nivel;
            }
            layer = new AutoCADLayer(capaResultado);

            string cuv = ProcesaPolilineaSimple(vivienda, LAYER_CONSTRUCCIONES, capaCUV, "CUV", 3, true);

            Map.Utility mapUtil = new Map.Utility(DWG);
            return cuv != null && mapUtil.RetrieveODRecordFromEntity(LAYER_CONSTRUCCIONES, vivienda.ObjectId, out Dictionary<string, object> retrievedRecordData) &&
                retrievedRecordData.TryGetValue("CUV", out object leido) && cuv == (string)leido;
        }

        #endregion
    }
}
