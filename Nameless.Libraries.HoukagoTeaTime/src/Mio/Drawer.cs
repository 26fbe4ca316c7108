using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
namespace Nameless.Libraries.HoukagoTeaTime.Mio
{
    public class Drawer
    {
        #region Constants
        /// <summary>
        /// Namespace, ClassName and Version feed ClassDefinition; a new NamelessDefinition is built
        /// on every read.
        /// </summary>
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string ClassName = "Drawer";
        private const string Version = "1.0.0";
        #endregion

        public static NamelessDefinition ClassDefinition
        {
            get
            {
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }

        /// <summary>
        /// draw a line with a start point, an end point and a color
        /// </summary>
        /// <param name="startPoint">start point of the line</param>
        /// <param name="endPoint">end point of the line</param>
        /// <param name="color">color for the line</param>
        /// <returns>the line's objectId</returns>
        public static ObjectId Line(Point3d startPoint, Point3d endPoint, Color color)
        {
            // Each call runs in its own TransactionMoment, so every line is committed on its own
            // rather than in one batch.
            return new TransactionMoment<object, ObjectId>(
                DrawLineTransactionMoment, Errors.CanNotDraw).Run(startPoint, endPoint, color);
        }

        /// <summary>
        /// Draw a cross with the geometric extents of an entity and a color to the specific entity
        /// also used to highlight an entity or something
        /// </summary>
        /// <param name="ent">entity to draw the cross</param>
        /// <param name="color">color to use</param>
        /// <returns>the resultant objectIds (2-line cross)</returns>
        public static ObjectIdCollection Cross(
            Entity ent, Color color)
        {
            // The two strokes are the diagonals of the entity's GeometricExtents box, so ent must
            // have valid extents when this is called.
            ObjectIdCollection res = new ObjectIdCollection();

            // The first stroke goes from MinPoint to MaxPoint and runs through both Z levels of
            // the box.
            res.Add(new TransactionMoment<object, ObjectId>(
                DrawLineTransactionMoment, Errors.CanNotDraw).Run(
                ent.GeometricExtents.MinPoint, ent.GeometricExtents.MaxPoint, color));
            
            // ptE and ptF are the other two corners, both at MaxPoint.Z, so the second stroke lies
            // flat at the top of the box.
            Point3d ptE = new Point3d(ent.GeometricExtents.MinPoint.X,
                ent.GeometricExtents.MaxPoint.Y, ent.GeometricExtents.MaxPoint.Z);

            Point3d ptF = new Point3d(ent.GeometricExtents.MaxPoint.X,
                ent.GeometricExtents.MinPoint.Y, ent.GeometricExtents.MaxPoint.Z);

            // A second TransactionMoment is built here, so the two strokes are committed
            // separately and the first one stays even if this one fails.
            res.Add(new TransactionMoment<object, ObjectId>(
                DrawLineTransactionMoment, Errors.CanNotDraw).Run(ptE, ptF, color));

            return res;
        }

        /// <summary>
        /// Draw a cross with half the length of the side
        /// </summary>
        /// <param name="point">center point</param>
        /// <param name="length">the result's side length</param>
        /// <param name="color">the color</param>
        /// <returns>the resultant objectIds (2-line cross)</returns>
        public static ObjectIdCollection Cross(Point3d point, double length, Color color)
        {
            ObjectIdCollection res = new ObjectIdCollection();
            // One TransactionMoment is reused for both strokes, but each Run is still its own
            // transaction.
            TransactionMoment<object, ObjectId> tr =
                    new TransactionMoment<object, ObjectId>(
                        DrawLineTransactionMoment, Errors.CanNotDraw);

            // Each endpoint is offset by cos(45°) * length / 2 on both X and Y, so each diagonal
            // is exactly length long. For length 10 the offset is about 3.536, the cross fills a
            // square of side about 7.07, and each stroke measures 2 * 3.536 * √2 = 10.
            Point3d firstPointCross = new Point3d(
                    point.X + (Math.Cos(45 * Math.PI / 180) * -length / 2),
                    point.Y + (Math.Cos(45 * Math.PI / 180) * length / 2), point.Z
                );

            Point3d secondPointCross = new Point3d(
                    point.X + (Math.Cos(45 * Math.PI / 180) * length / 2),
                    point.Y + (Math.Cos(45 * Math.PI / 180) * -length / 2), point.Z
                );

            // The first stroke runs from the upper left to the lower right around point.
            res.Add(tr.Run(firstPointCross, secondPointCross, color));

            // The second stroke runs from the lower left to the upper right, and both keep
            // point.Z.
            Point3d thirdPointCross = new Point3d(
                    point.X + (Math.Cos(45 * Math.PI / 180) * -length / 2),
                    point.Y + (Math.Cos(45 * Math.PI / 180) * -length / 2), point.Z
                );

            Point3d fourthPointCross = new Point3d(
                    point.X + (Math.Cos(45 * Math.PI / 180) * length / 2),
                    point.Y + (Math.Cos(45 * Math.PI / 180) * length / 2), point.Z
                );

            res.Add(tr.Run(thirdPointCross, fourthPointCross, color));

            return res;
        }

        /// <summary>
        /// change the entity's color [object must be on a editable layer]
        /// </summary>
        /// <param name="entId">objectId of the entity</param>
        /// <param name="color">new entity's color</param>
        /// <returns>returns a empty mio</returns>
        public static EmptyMio ChangeColor(ObjectId entId, Color color)
        {
            // Run passes entId and then color, the order UpdateEntityColorMoment reads from its
            // parameters.
            return new TransactionMoment<object, Structures.EmptyMio>(
                UpdateEntityColorMoment, Errors.CanNotDraw).Run(entId, color);
        }

        /// <summary>
        /// draw a entity with a certain color
        /// </summary>
        /// <param name="ent">the entity to be drawn</param>
        /// <param name="color">the color</param>
        /// <param name="BlockName">the block to draw</param>
        /// <returns>the resultant objId of the ent added</returns>
        public static ObjectId Entity(Autodesk.AutoCAD.DatabaseServices.Entity ent, Color color, string BlockName = "")
        {
            ObjectId objId = new ObjectId();
            // An empty BlockName sends the entity to the current space (model or paper); any other
            // name is looked up as a block table record.
            if (BlockName == "")
            {
                objId = Application.DocumentManager.MdiActiveDocument.Database.CurrentSpaceId;
            }
            else
            {
                objId = Finder.BlockTableRecordNameId(BlockName);
            }

            // The argument order ent, color, block id must match the indexes read in
            // DrawEntityTransactionMoment.
            return new TransactionMoment<object, ObjectId>(
                DrawEntityTransactionMoment, Errors.CanNotDraw).Run(ent, color, objId);
        }

        /// <summary>
        /// draw some entities with the same color
        /// </summary>
        /// <param name="ents">the collection with the entities to be drawn</param>
        /// <param name="color">its color</param>
        /// <param name="BlockName">the block to draw</param>
        /// <returns>the resultant objIds of the ents added</returns>
        public static ObjectIdCollection Entities(DBObjectCollection ents, Color color, string BlockName = "")
        {
            ObjectId objId = new ObjectId();
            // The block choice follows the same rule as in Entity: an empty name means the current
            // space.
            if (BlockName == "")
            {
                objId = Application.DocumentManager.MdiActiveDocument.Database.CurrentSpaceId;
            }
            else
            {
                objId = Finder.BlockTableRecordNameId(BlockName);
            }

            // All entities are appended in one transaction, so either the whole collection is
            // added or none of it is.
            return new TransactionMoment<object, ObjectIdCollection>(
                DrawEntitiesTransactionMoment, Errors.CanNotDraw).Run(ents, color, objId);
        }

        /// <summary>
        /// erase the entities selected 
        /// </summary>
        /// <param name="objIds">the objectIds with the entities to erase</param>
        public static void Erase(ObjectIdCollection objIds)
        {
            // Only the first collection is read by EraseTransactionMoment.
            new TransactionMoment<ObjectIdCollection, EmptyMio>(
                EraseTransactionMoment, Errors.CanNotBeErased).Run(objIds);
        }

        /// <summary>
        /// Erase entities from an array of objectIds
        /// </summary>
        /// <param name="objIds">the objectIds of the entities to erase</param>
        public static void Erase(params ObjectId[] objIds)
        {
            // The params array is copied into an ObjectIdCollection because the erase moment only
            // takes that type. An empty array gives an empty collection.
            ObjectIdCollection objIdCollection = new ObjectIdCollection();

            foreach (ObjectId var in objIds)
            {
                objIdCollection.Add(var);
            }

            new TransactionMoment<ObjectIdCollection, EmptyMio>(
                EraseTransactionMoment, Errors.CanNotBeErased).Run(objIdCollection);
        }

        /// <summary>
        /// draw a polyline 2d as a polygon
        /// </summary>
        /// <param name="polygon">geometry to work with</param>
        /// <param name="color">the color for the polylyne</param>
        /// <param name="blockName">the block to draw</param>
        /// <returns>the resultant objId of the polyline</returns>
        public static ObjectId Polygon2D(Polygon2D polygon, Color color, string blockName = "")
        {
            Polyline pl = new Polyline();

            // The vertices are added in collection order with zero bulge and zero width, so every
            // segment is straight.
            for (int i = 0; i < polygon.VertexCollection.Count; i++)
            {
                pl.AddVertexAt(i, polygon.VertexCollection[i], 0, 0, 0);
            }

            // The color is set here and set again by DrawEntityTransactionMoment through Entity.
            pl.Color = color;
            // Closing the polyline adds the segment from the last vertex back to the first, so the
            // polygon's vertex list should not repeat its first point.
            pl.Closed = true;

            return Entity(pl, color, blockName);
        }

        /// <summary>
        /// draw a polyline 2d as any geometry
        /// </summary>
        /// <param name="geometry">geometry to work with</param>
        /// <param name="color">the color of the polyline</param>
        /// <param name="blockName">the block annonymous to draw</param>
        /// <param name="closed">if the geometry is closed or not</param>
        /// <returns>the resultant objId of the polyline</returns>
        public static ObjectId Geometry2D(Geometry2D geometry, Color color, string blockName = "", bool closed = true)
        {
            Polyline pl = new Polyline();

            for (int i = 0; i < geometry.VertexCollection.Count; i++)
            {
                pl.AddVertexAt(i, geometry.VertexCollection[i], 0, 0, 0);
            }
            pl.Color = color;
            // With closed false the polyline ends at the last vertex and no segment joins it back
            // to the start.
            pl.Closed = closed;

            return Entity(pl, color, blockName);
        }

        /// <summary>
        /// draw a polyline 2d as any geometry
        /// </summary>
        /// <param name="geometry">geometry to draw</param>
        /// <param name="color">its polyline color</param>
        /// <param name="layerName">the layers name</param>
        /// <param name="blockName">the block annonymous to draw</param>
        /// <param name="closed">if the geometry is closed or not</param>
        /// <returns>the resultant objId of the polyline</returns>
        public static ObjectId Geometry2D(Geometry2D geometry, Color color, string layerName,
            string blockName = "", bool closed = true)
        {
            Polyline pl = new Polyline();

            for (int i = 0; i < geometry.VertexCollection.Count; i++)
            {
                pl.AddVertexAt(i, geometry.VertexCollection[i], 0, 0, 0);
            }
            pl.Color = color;
            pl.Closed = closed;
            // The layer name is given to the polyline before it is added to the database.
            pl.Layer = layerName;

            return Entity(pl, color, blockName);
        }

        /// <summary>
        /// draw the vertices of a polyline and eventually the initial coordenates and the angle for each vertice
        /// </summary>
        /// <param name="qd">the geometry we want to draw</param>
        /// <param name="txtHeight">the text height</param>
        /// <param name="color">the color of them</param>
        /// <param name="showCoords">if we want to show the coords</param>
        /// <param name="showAngle">if we want to show the angle</param>
        /// <returns>returns the ObjectId's of the dbtexts drawn as a collection</returns>
        public static ObjectIdCollection QuadrilateralVertices(Ritsu.Shapes.Quadrilateral2D qd,
            double txtHeight, Color color, bool showCoords = false, bool showAngle = false)
        {
            ObjectIdCollection idsColl = new ObjectIdCollection();
            TransactionMoment<object, ObjectIdCollection> trVertex =
                    new TransactionMoment<object, ObjectIdCollection>(
                        DrawQuadrilateralVertexTransactionMoment, Errors.CanNotDraw);

            // Run passes qd, txtHeight, color, showCoords, showAngle, which is the order the
            // moment reads them.
            idsColl = trVertex.Run(qd, txtHeight, color, showCoords, showAngle);

            return idsColl;
        }

        /// <summary>
        /// draw geometry vertices
        /// </summary>
        /// <param name="geom2D">the polyline 2d geometry we have</param>
        /// <param name="txtHeight">the txt height</param>
        /// <param name="color">the color</param>
        /// <param name="asNumber">draw the vertice with numbers or letters</param>
        /// <param name="showCoords">if we want to show the coords</param>
        /// <returns>returns the ObjectId's of the dbtexts drawn as a collection</returns>
        public static ObjectIdCollection GeometryVertices(Geometry2D geom2D,
            double txtHeight, Color color, bool asNumber = false, bool showCoords = false)
        {
            ObjectIdCollection idsColl = new ObjectIdCollection();
            TransactionMoment<object, ObjectIdCollection> trVertex =
                    new TransactionMoment<object, ObjectIdCollection>(
                        DrawVertexTransactionMoment, Errors.CanNotDraw);

            // showCoords goes before asNumber here, reversed from the parameter list, to match the
            // indexes read in DrawVertexTransactionMoment.
            idsColl = trVertex.Run(geom2D, txtHeight, color, showCoords, asNumber);

            return idsColl;
        }

        /// <summary>
        /// draw a hatch on objects
        /// </summary>
        /// <param name="transparency">transparency of the hatch: 0 (micro transparency) to 255 (notransparency)
        /// </param>
        /// <param name="normal">normal of the hatch</param>
        /// <param name="color">its color</param>
        /// <param name="blockName">the block to draw</param>
        /// <param name="objIds">objectIds to represent on the block</param>
        /// <returns>the hatch's objectId</returns>
        public static ObjectId SolidHatch(byte transparency, Vector3d normal, Color color, string blockName = "", params ObjectId[] objIds)
        {
            // An empty blockName puts the hatch in the current space; otherwise the named block
            // table record is used.
            ObjectId objId = new ObjectId();
            if (blockName == "")
            {
                objId = Application.DocumentManager.MdiActiveDocument.Database.CurrentSpaceId;
            }
            else
            {
                objId = Finder.BlockTableRecordNameId(blockName);
            }

            // objIds is passed as one array element, so the moment reads the whole boundary set
            // from data[4].
            return new TransactionMoment<object, ObjectId>(
                SolidHatchTransactionMoment, Errors.CanNotDraw).Run(transparency, normal, color, objId, objIds);
        }

        /// <summary>
        /// refresh a polyline
        /// </summary>
        /// <param name="plId">polyline id</param>
        /// <param name="geometry">new geometric structure for the polyline</param>
        /// <param name="color">the color for the polyline</param>
        /// <param name="closed">if its closed or not</param>
        /// <returns>returns the polyline id (the same as the parameter)</returns>
        public static ObjectId RefreshGeometry2D(ObjectId plId, Geometry2D geometry, Color color, bool closed = true)
        {
            // The argument order plId, geometry, color, closed matches the indexes in
            // Update2DGeometryTransactionMoment.
            return new TransactionMoment<object, ObjectId>(Update2DGeometryTransactionMoment,
                Errors.CanNotDraw).Run(plId, geometry, color, closed);
        }

        /// <summary>
        /// Update the text's value
        /// </summary>
        /// <param name="text">the text itself</param>
        /// <param name="textString">the text's value</param>
        public static void UpdateTextValue(DBText text, string textString)
        {
            // Only the ObjectId is passed on, so the text is opened again for write inside the new
            // transaction.
            new TransactionMoment<object, EmptyMio>(UpdateDbText_TextStringMoment,
                Errors.CanNotDraw).Run(text.ObjectId, textString);
        }

        /// <summary>
        /// Update the text's value with its objectId
        /// </summary>
        /// <param name="textId">the text objectId</param>
        /// <param name="textString">the text's value</param>
        public static void UpdateTextValue(ObjectId textId, string textString)
        {
            new TransactionMoment<object, EmptyMio>(UpdateDbText_TextStringMoment,
                Errors.CanNotDraw).Run(textId, textString);
        }
        #region Transaction moments


        /// <summary>
        /// TrMoment updater of the text value
        /// </summary>
        private static EmptyMio UpdateDbText_TextStringMoment(Document doc, Transaction tr, params object[] data)
        {
            // data[0] must be an ObjectId and data[1] a string; a different order makes these
            // casts throw.
            ObjectId textId = (ObjectId)data[0];
            string textString = (string)data[1];

            DBText dbText = textId.GetObject(OpenMode.ForWrite) as DBText;

            dbText.TextString = textString;

            // The result is null rather than a new EmptyMio, so callers get nothing back from this
            // moment.
            return null;
        }

        /// <summary>
        /// trmoment of the quadrilateral vertex
        /// </summary>
        private static ObjectIdCollection DrawQuadrilateralVertexTransactionMoment(Autodesk.AutoCAD.ApplicationServices.Document currentDoc
            , Transaction tr, params object[] data)
        {
            ObjectIdCollection objIds = new ObjectIdCollection();

            Quadrilateral2D qd = (Quadrilateral2D)data[0];
            double txtHeight = (double)data[1];
            Color color = (Color)data[2];
            bool showCoords = (bool)data[3];
            bool showAngle = (bool)data[4];

            DBText[] vertices = new DBText[4];
            // The labels A to D follow PtA to PtD in this order, and each label is placed on its
            // own vertex.
            Point2d[] coords = new Point2d[4] { qd.PtA, qd.PtB, qd.PtC, qd.PtD };

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new DBText();
                vertices[i].Height = txtHeight;
                vertices[i].Color = color;
                // The text sits at Z = 0 whatever the Z of the current space.
                vertices[i].Position = coords[i].Point2Dto3D(0);
            }

            vertices[0].TextString = "A";
            vertices[1].TextString = "B";
            vertices[2].TextString = "C";
            vertices[3].TextString = "D";

            // The coordinates are added after the letter and formatted with 2 decimals, e.g. "A "
            // followed by PtA.
            if (showCoords)
            {
                vertices[0].TextString = vertices[0].TextString + " " + qd.PtA.FormatPoint(2);
                vertices[1].TextString = vertices[1].TextString + " " + qd.PtB.FormatPoint(2);
                vertices[2].TextString = vertices[2].TextString + " " + qd.PtC.FormatPoint(2);
                vertices[3].TextString = vertices[3].TextString + " " + qd.PtD.FormatPoint(2);
            }
            // The angle is rounded to 2 decimals and is added after any coordinates, so with both
            // flags on the label reads letter, then point, then ", ϴ:" and the angle.
            if (showAngle)
            {
                vertices[0].TextString = vertices[0].TextString + ", ϴ:" +
                    Math.Round(qd.PtA_Ang, 2).ToString() + "°";
                vertices[1].TextString = vertices[1].TextString + ", ϴ:" +
                    Math.Round(qd.PtB_Ang, 2).ToString() + "°";
                vertices[2].TextString = vertices[2].TextString + ", ϴ:" +
                    Math.Round(qd.PtC_Ang, 2).ToString() + "°";
                vertices[3].TextString = vertices[3].TextString + ", ϴ:" +
                    Math.Round(qd.PtD_Ang, 2).ToString() + "°";
            }

            // The vertex labels always go to the current space, whatever block the geometry itself
            // was drawn in.
            BlockTableRecord btr = (BlockTableRecord)currentDoc.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite);

            foreach (var var in vertices)
            {
                btr.AppendEntity(var);
                tr.AddNewlyCreatedDBObject(var, true);
                objIds.Add(var.ObjectId);
            }

            return objIds;
        }

        /// <summary>
        /// trmoment of the geometry vertex
        /// </summary>
        private static ObjectIdCollection DrawVertexTransactionMoment(Autodesk.AutoCAD.ApplicationServices.Document currentDoc
            , Transaction tr, params object[] data)
        {
            ObjectIdCollection objIds = new ObjectIdCollection();

            Geometry2D geom2D = (Geometry2D)data[0];
            double txtHeight = (double)data[1];
            Color color = (Color)data[2];
            bool showCoords = (bool)data[3];
            bool asNumber = (bool)data[4];

            // Each vertex gets one DBText, so an empty geometry adds nothing and returns an empty
            // collection.
            DBText[] vertices = new DBText[geom2D.VertexCollection.Count];
            string listOfLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string againLetterCounter = "";
            double c = 0;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new DBText();
                vertices[i].Height = txtHeight;
                vertices[i].Color = color;
                vertices[i].Position = geom2D.VertexCollection[i].Point2Dto3D(0);

                if (asNumber)
                {
                    // With asNumber on, the labels start at 0 and match the vertex index.
                    vertices[i].TextString = i.ToString();
                }
                else
                {
                    // i / 26 is integer division, so the value stored in c is a whole number.
                    // Vertices 0 to 25 get A to Z, 26 to 51 get A1 to Z1, and 52 becomes A2.
                    c = i / listOfLetters.Length;
                    againLetterCounter = c == 0 ? "" : c.ToString();

                    vertices[i].TextString = listOfLetters[i % listOfLetters.Length] + againLetterCounter;
                }

                if (showCoords)
                {
                    vertices[i].TextString = vertices[i].TextString + " " +
                    geom2D.VertexCollection[i].FormatPoint(2);
                }
            }

            // Like the quadrilateral labels, these texts always go to the current space.
            BlockTableRecord btr = (BlockTableRecord)currentDoc.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite);

            foreach (var var in vertices)
            {
                btr.AppendEntity(var);
                tr.AddNewlyCreatedDBObject(var, true);
                objIds.Add(var.ObjectId);
            }

            return objIds;
        }

        /// <summary>
        /// draw a line
        /// </summary>
        /// <param name="currentDoc">cadDoc</param>
        /// <param name="tr">transaction</param>
        /// <param name="data">params, in this case, they will be the startPoint, endPoint and curve color</param>
        /// <returns>the line's ObjecitId added</returns>
        private static ObjectId DrawLineTransactionMoment(Document currentDoc, Transaction tr, params object[] data)
        {
            Point3d startPoint = (Point3d)data[0];
            Point3d endPoint = (Point3d)data[1];
            Color color = (Color)data[2];

            // The line keeps the Z values of both points, which makes it a 3D segment.
            Line line = new Line(startPoint, endPoint);
            line.Color = color;

            // Lines always go to the current space; Line and both Cross overloads have no block
            // parameter.
            BlockTableRecord btr = (BlockTableRecord)
                currentDoc.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite);

            btr.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);

            return line.ObjectId;
        }

        /// <summary>
        /// update a entity's colors
        /// </summary>
        /// <returns>nothing [void]</returns>
        private static EmptyMio UpdateEntityColorMoment(Document doc, Transaction tr, params object[] trParameters)
        {
            ObjectId entId = (ObjectId)trParameters[0];
            // The color is read with as, so a value of another type becomes null instead of
            // throwing.
            Color color = trParameters[1] as Color;

            // The entity must be opened for write, so its layer must allow changes.
            Autodesk.AutoCAD.DatabaseServices.Entity ent = entId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
            ent.Color = color;

            return null;
        }

        /// <summary>
        /// hatch transaction moment
        /// </summary>
        private static ObjectId SolidHatchTransactionMoment(Document currentDoc, Transaction tr, params object[] data)
        {
            byte transparency = (byte)data[0];
            Vector3d normal = (Vector3d)data[1];
            Color color = (Color)data[2];
            ObjectId blockId = (ObjectId)data[3];
            ObjectId[] objIds = (ObjectId[])data[4];

            ObjectIdCollection oColl = new ObjectIdCollection();

            Hatch hatch = new Hatch();
            // The byte is used directly as the alpha of the Transparency.
            hatch.Transparency = new Transparency(transparency);
            hatch.Normal = normal;
            hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
            // Only the color index is copied to the hatch, so the hatch keeps the ACI number and
            // none of the other color data.
            hatch.ColorIndex = color.ColorIndex;

            // The hatch is appended and registered with the transaction before Associative is set
            // and the loop is added, so it is already in the database when it is linked to its
            // boundary objects.
            BlockTableRecord btr = (BlockTableRecord)blockId.GetObject(OpenMode.ForWrite);
            btr.AppendEntity(hatch);
            tr.AddNewlyCreatedDBObject(hatch, true);
            hatch.Associative = true;

            foreach (ObjectId var in objIds)
            {
                oColl.Add(var);
            }

            // Every id given forms one single external loop, so together the objects should make
            // up one closed boundary.
            hatch.AppendLoop(HatchLoopTypes.External, oColl);
            // EvaluateHatch builds the solid fill from the loop that was just added.
            hatch.EvaluateHatch(true);

            return hatch.ObjectId;
        }

        /// <summary>
        /// draw a entity trmoment
        /// </summary>
        private static ObjectId DrawEntityTransactionMoment(Document currentDoc
            , Transaction tr, params object[] data)
        {
            Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)data[0];
            Color color = (Color)data[1];
            ObjectId objId = (ObjectId)data[2];

            // The color given here overrides any color the entity already had.
            ent.Color = color;
            BlockTableRecord btr = (BlockTableRecord)objId.GetObject(OpenMode.ForWrite);
            btr.AppendEntity(ent);
            tr.AddNewlyCreatedDBObject(ent, true);

            return ent.ObjectId;
        }

        /// <summary>
        /// draw entities trmoment
        /// </summary>
        private static ObjectIdCollection DrawEntitiesTransactionMoment(Document currentDoc
            , Transaction tr, params object[] data)
        {
            DBObjectCollection dbObjColl = (DBObjectCollection)data[0];
            Color color = (Color)data[1];
            ObjectId objId = (ObjectId)data[2];
            ObjectIdCollection objColl = new ObjectIdCollection();

            Autodesk.AutoCAD.DatabaseServices.Entity entToAdd;
            BlockTableRecord btr = (BlockTableRecord)objId.GetObject(OpenMode.ForWrite);
            // Every item must be an Entity or the cast throws and the transaction is not
            // committed.
            foreach (DBObject var in dbObjColl)
            {
                entToAdd = (Autodesk.AutoCAD.DatabaseServices.Entity)var;
                entToAdd.Color = color;
                btr.AppendEntity(entToAdd);
                tr.AddNewlyCreatedDBObject(entToAdd, true);

                // The ObjectId is read only after AddNewlyCreatedDBObject, once the entity belongs
                // to the database.
                objColl.Add(var.ObjectId);
            }

            return objColl;
        }

        /// <summary>
        /// erasing transaction moment
        /// </summary>
        /// <returns>empty mio (no return)</returns>
        private static EmptyMio EraseTransactionMoment(
            Autodesk.AutoCAD.ApplicationServices.Document currentDoc, Transaction tr, params ObjectIdCollection[] objIds)
        {
            DBObject dbObject;

            foreach (ObjectId var in objIds[0])
            {
                // Erased objects are opened too, so ids that are already erased, or repeated in
                // the collection, are skipped rather than failing the whole erase.
                dbObject = var.GetObject(OpenMode.ForWrite, true);

                if (!dbObject.IsErased)
                {
                    dbObject.Erase();
                }
            }

            return new EmptyMio();
        }

        /// <summary>
        /// trmoment for update any polyline geom2d
        /// </summary>
        /// <param name="currentDoc">autocad document param</param>
        /// <param name="tr">transaction</param>
        /// <param name="data">
        /// ObjectId of the polyline, Geometry2D with the new vertices,
        /// Color of the polyline and whether it is closed
        /// </param>
        /// <returns>the polyline's objectId</returns>
        private static ObjectId Update2DGeometryTransactionMoment(Document currentDoc, Transaction tr, params object[] data)
        {
            ObjectId plId = (ObjectId)data[0];
            Geometry2D geometry = (Geometry2D)data[1];
            Color color = (Color)data[2];
            bool closed = (bool)data[3];

            Polyline pl = (Polyline)plId.GetObject(OpenMode.ForWrite);

            // The last vertex is removed until only one is left, and then that vertex is moved.
            // The first vertex keeps its bulge and widths from before.
            while (pl.NumberOfVertices > 1)
            {
                pl.RemoveVertexAt(pl.NumberOfVertices - 1);
            }

            // The geometry must have at least one vertex, or reading VertexCollection[0] throws
            // and nothing changes.
            pl.SetPointAt(0, geometry.VertexCollection[0]);

            for (int i = 1; i < geometry.VertexCollection.Count; i++)
            {
                // The new vertices start at index 1, after the reused first vertex, with zero
                // bulge and zero width.
                pl.AddVertexAt(i, geometry.VertexCollection[i], 0, 0, 0);
            }

            pl.Color = color;
            pl.Closed = closed;

            // The same id that was passed in is returned, since the polyline is changed in place.
            return pl.ObjectId;
        }

        #endregion
    }
}
