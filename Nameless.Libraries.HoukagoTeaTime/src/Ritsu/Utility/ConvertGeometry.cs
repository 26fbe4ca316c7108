/*
 * Reshapes AutoCAD polylines and builds regions from curves or vertices. FlipPolyline and
 * EditPolyline each hand a private callback and their arguments to a TransactionMoment. Each
 * callback reads those arguments from trData by position, so the order given to Run must match the
 * callback's casts. EditPolyline's callback relies on TryConvertToGeometry2D to turn arc segments
 * into runs of points before rewriting the polyline with straight segments. The Try methods report
 * failure by returning false, while ToRegion and ToHollowedRegion raise JulietException.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility
{
    public class ConvertGeometry
    {
        /// <summary>
        /// closed sets the Closed flag of the flipped result. It defaults to true, so an open
        /// polyline becomes closed unless false is passed.
        /// </summary>
        public static void FlipPolyline(Polyline pl, bool closed = true)
        {
            var flipMoment = new TransactionMoment<object, Nothingness>(FlipPolylineTransactionMoment, Errors.CanNotFlipPl);
            flipMoment.Run(pl, closed);
        }


        /// <summary>
        /// By default this flattens with a tolerance of 0.05 and 5 arc segments, and closes the
        /// result.
        /// </summary>
        public static void EditPolyline(Polyline pl, bool closed = true, double percentOfTolerance = 0.05, int arcSegments = 5)
        {
            var editMoment = new TransactionMoment<object, Nothingness>(EditPolylineTransactionMoment, Errors.CanNotFlipPl);
            editMoment.Run(pl, closed, percentOfTolerance, arcSegments);
        }


        /// <summary>
        /// Flips the polyline accord to the polyline direction passed in parameters
        /// </summary>
        public static void FlipPolyline(Polyline pl, ClockwiseDirection polylineDirection)
        {
            ClockwiseDirection plDirectionInternal = Tools2D.CheckClockwiseDirection(pl);

            // A flip happens only when the current direction differs from the requested one, and
            // the polyline keeps its current Closed state.
            if (polylineDirection != plDirectionInternal)
            {
                FlipPolyline(pl, pl.Closed);
            }

        }


        #region Private methods

        /// <summary>
        /// Writes the vertices back in reverse order. Example with three vertices: i = 2, 1, 0
        /// gives k = 1, 0, 2. So the new first vertex is old vertex 2 carrying the data of old
        /// segment 1, and the wrap-around to k = 2 hands the old closing segment to old vertex 0,
        /// which is now last.
        /// </summary>
        private static Nothingness FlipPolylineTransactionMoment(Document doc, Transaction tr, params object[] trData)
        {
            // The clone keeps the original points, bulges and widths readable after Reset(false,
            // 0) removes them from the writable object below.
            Polyline pl = (trData[0] as Polyline).Clone() as Polyline;
            bool closed = (bool)trData[1];

            // Opened for write through its ObjectId, so the polyline passed in must belong to a
            // database.
            Polyline editablePolyline = (trData[0] as Polyline).ObjectId.GetObject(OpenMode.ForWrite) as Polyline;
            editablePolyline.Reset(false, 0);


            int i = pl.NumberOfVertices - 1;
            int j = 0;
            while (i >= 0)
            {
                // Each vertex takes the bulge, negated, and the swapped widths of the segment that
                // ended at it, which now starts at it and runs the other way.
                int k = (i + pl.NumberOfVertices - 1) % pl.NumberOfVertices;
                editablePolyline.AddVertexAt(j, pl.GetPoint2dAt(i), -pl.GetBulgeAt(k), pl.GetEndWidthAt(k), pl.GetStartWidthAt(k));
                i--; j++;
            }

            editablePolyline.Closed = closed;
            return null;
        }

        /// <summary>
        /// The polyline is left untouched when conversion fails, because the reset happens only
        /// inside the success branch.
        /// </summary>
        private static Nothingness EditPolylineTransactionMoment(Document doc, Transaction tr, params object[] trData)
        {
            Polyline pl = (trData[0] as Polyline).Clone() as Polyline;
            bool closed = (bool)trData[1];
            // These casts unbox, so the values in trData must be exactly a double and an int.
            double percentOfTolerance = (double)trData[2];
            int arcSegments = (int)trData[3];


            // A double third argument selects the tolerance overload, so duplicate points are
            // tested with PointTools.ContainsPoint.
            Geometry2D geom = null;

            //Trying to get a flatten polyline
            if (TryConvertToGeometry2D(out geom, pl, percentOfTolerance, arcSegments))
            {


                Polyline editablePolyline = (trData[0] as Polyline).ObjectId.GetObject(OpenMode.ForWrite) as Polyline;
                editablePolyline.Reset(false, 0);


                for (int i = 0; i < geom.VertexCollection.Count; i++)
                {
                    // Every new vertex gets zero bulge and zero widths, so the result has only
                    // straight segments through the flattened points.
                    editablePolyline.AddVertexAt(i, geom.VertexCollection[i], 0, 0, 0);
                }

                editablePolyline.Closed = closed;
            }
            return null;
        }


        #endregion

        /// <summary>
        /// Hands the entities to Region.CreateFromCurves and keeps only its first region. Any
        /// exception returns false, leaving region as the blank Region created on entry.
        /// </summary>
        public static bool TryConvertToRegion(out Region region, params Entity[] entities)
        {
            region = new Region();
            bool convertionSuccessful = false;


            //Converting to Region
            try
            {
                DBObjectCollection dboCollection = new DBObjectCollection();


                foreach (var entity in entities)
                {
                    dboCollection.Add(entity);
                }


                DBObjectCollection tempRegion = new DBObjectCollection();
                tempRegion = Region.CreateFromCurves(dboCollection);
                region = (Region)tempRegion[0];
                convertionSuccessful = true;
            }
            catch (Exception)
            {
                convertionSuccessful = false;
            }

            return convertionSuccessful;

        }




        #region ConvertToSimpleShape
        /// <summary>
        /// Flattens a polyline into a point list: each bulged segment adds the points of an Arc2D
        /// built with arcSegments, and each straight one adds its end point. A point already in the
        /// list is skipped, so a shape that returns to its start does not repeat vertex 0. An empty
        /// polyline throws at GetPoint2dAt(0) and returns false with geom null. A single vertex
        /// skips the loop and yields a one-point Geometry2D.
        /// </summary>
        public static bool TryConvertToGeometry2D(out Geometry2D geom, Polyline pl, int arcSegments = 5)
        {
            geom = null;
            bool convertionSuccessful = false;

            try
            {

                convertionSuccessful = true;

                Point2d startPt, endPt;
                double bulge;
                CircularArc2d ptArc;



                //Getting primitive shape

                Point2dCollection vertex = new Point2dCollection();
                vertex.Add(pl.GetPoint2dAt(0));
                Arc2D arco = null;


                for (int i = 1; i < pl.NumberOfVertices; i++)
                {
                    startPt = pl.GetPoint2dAt(i - 1);
                    endPt = pl.GetPoint2dAt(i);
                    bulge = pl.GetBulgeAt(i - 1);


                    // Bulges are rounded to 4 decimals first, so 0.00004 counts as straight and
                    // adds only endPt. The closing test below compares the raw bulge with 0.0
                    // instead.
                    if (Math.Abs(Math.Round(bulge, 4)) != 0)
                    {
                        // Only an arc segment has an arc to read; a straight one throws.
                        ptArc = pl.GetArcSegment2dAt(i - 1);
                        arco = new Arc2D(startPt, endPt, bulge, ptArc.Center, arcSegments);

                        // An arc whose radius rounds to 0.00 adds no points for this segment, not
                        // even endPt.
                        if (Math.Round(arco.Radius, 2) != 0)
                        {
                            foreach (Point2d pt in arco.VertexCollection)
                            {
                                if (!vertex.Contains(pt))
                                    vertex.Add(pt);
                            }
                        }

                    }

                    else
                    {
                        if (!vertex.Contains(endPt))
                            vertex.Add(endPt);
                    }


                    // On the last vertex, the segment back to vertex 0 is examined, whether or not
                    // the polyline is marked closed. Only a bulged closing segment adds points; a
                    // straight one adds nothing, since vertex 0 is already the first entry. A
                    // failure here is swallowed, so the points gathered so far still form the
                    // result.
                    if (i == pl.NumberOfVertices - 1)
                    {
                        if (pl.GetBulgeAt(i) != 0.0)
                        {
                            try
                            {
                                ptArc = pl.GetArcSegment2dAt(i);
                                arco = new Arc2D(endPt, pl.GetPoint2dAt(0), pl.GetBulgeAt(i), ptArc.Center, arcSegments);
                                if (Math.Round(arco.Radius, 2) != 0)
                                {
                                    foreach (Point2d pt in arco.VertexCollection)
                                    {
                                        if (!vertex.Contains(pt))
                                            vertex.Add(pt);
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                        }

                    }

                }

                //Creating a Geometry2D instance
                geom = new Geometry2D(vertex);

            }

            catch (Exception)
            {
                // geom is assigned only after the loop, so any failure leaves it null.
                convertionSuccessful = false;
            }

            return convertionSuccessful;
        }

        /// <summary>
        /// Same walk as the overload above, except a point is skipped when PointTools.ContainsPoint
        /// finds it in the list under percentOfTolerance, instead of by Contains. A call whose
        /// third argument is an int literal binds to the other overload; a double binds here.
        /// </summary>
        public static bool TryConvertToGeometry2D(out Geometry2D geom, Polyline pl, double percentOfTolerance, int arcSegments = 5)
        {
            geom = null;
            bool convertionSuccessful = false;

            try
            {

                convertionSuccessful = true;

                Point2d startPt, endPt;
                double bulge;
                CircularArc2d ptArc;



                //Getting primitive shape

                Point2dCollection vertex = new Point2dCollection();
                vertex.Add(pl.GetPoint2dAt(0));
                Arc2D arco = null;


                for (int i = 1; i < pl.NumberOfVertices; i++)
                {
                    startPt = pl.GetPoint2dAt(i - 1);
                    endPt = pl.GetPoint2dAt(i);
                    bulge = pl.GetBulgeAt(i - 1);
                    

                    if (Math.Abs(Math.Round(bulge, 4)) != 0)
                    {
                        // Only an arc segment has an arc to read; a straight one throws.
                        ptArc = pl.GetArcSegment2dAt(i - 1);
                        arco = new Arc2D(startPt, endPt, bulge, ptArc.Center, arcSegments);
                        
                        if (Math.Round(arco.Radius, 2) != 0)
                        {
                            foreach (Point2d pt in arco.VertexCollection)
                            {
                                if (!PointTools.ContainsPoint(vertex,pt, percentOfTolerance))
                                    vertex.Add(pt);
                            }
                        }

                    }

                    else
                    {
                        if (!PointTools.ContainsPoint(vertex,endPt, percentOfTolerance))
                            vertex.Add(endPt);
                    }


                    if (i == pl.NumberOfVertices - 1)
                    {
                        if (pl.GetBulgeAt(i) != 0.0)
                        {
                            try
                            {
                                ptArc = pl.GetArcSegment2dAt(i);
                                arco = new Arc2D(endPt, pl.GetPoint2dAt(0), pl.GetBulgeAt(i), ptArc.Center, arcSegments);
                                if (Math.Round(arco.Radius, 2) != 0)
                                {
                                    foreach (Point2d pt in arco.VertexCollection)
                                    {
                                        if (!PointTools.ContainsPoint(vertex,pt, percentOfTolerance))
                                            vertex.Add(pt);
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                        }

                    }

                }

                //Creating a Geometry2D instance
                geom = new Geometry2D(vertex);

            }

            catch (Exception)
            {
                convertionSuccessful = false;
            }

            return convertionSuccessful;
        }


        // Converts an entry of parameter Entity classes to Region.
        public static void ToRegion(out Region region, params Entity[] entities)
        {
            // Same conversion as TryConvertToRegion, but a failure is raised as JulietException
            // with the original exception inside, instead of returning false.
            region = new Region();

            try
            {
                DBObjectCollection dboCollection = new DBObjectCollection();


                foreach (var entity in entities)
                {
                    dboCollection.Add(entity);
                }


                DBObjectCollection tempRegion = new DBObjectCollection();
                tempRegion = Region.CreateFromCurves(dboCollection);
                region = (Region)tempRegion[0];
            }

            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // The AutoCAD exception must be caught before the general one, since it derives
                // from System.Exception; both branches wrap the error the same way.
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
            catch (Exception e)
            {
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
        }


        // Transform a Region with points to Region with Entities
        public static void ToRegion(out Region region, Point2dCollection vertices)
        {
            // Builds an in-memory polyline with straight, zero-width segments through the vertices
            // in order, then makes a region from it. The polyline is never added to a database.
            region = new Region();

            try
            {
                DBObjectCollection dboCollection = new DBObjectCollection();

                Polyline symbolPl = new Polyline();
                for (int i = 0; i < vertices.Count; i++)
                {
                    symbolPl.AddVertexAt(i, vertices[i], 0, 0, 0);
                }
                // Closing joins the last vertex back to the first, so vertices need not repeat the
                // start point.
                symbolPl.Closed = true;
                dboCollection.Add(symbolPl);


                DBObjectCollection tempRegion = new DBObjectCollection();
                tempRegion = Region.CreateFromCurves(dboCollection);
                region = (Region)tempRegion[0];
            }

            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
            catch (Exception e)
            {
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
        }

        /// <summary>
        /// For each entity behind HollowedRegionIds, subtracts a region made from it from outLine
        /// in place. It then returns that same object as hollowedRegion, so the caller's outLine is
        /// changed too. An entity that cannot become a region is skipped without error. An
        /// exception from Mio.Summoner.Entities or from a subtraction becomes JulietException.
        /// </summary>
        public static void ToHollowedRegion(Region outLine, ObjectIdCollection HollowedRegionIds, out Region hollowedRegion)
        {
            try
            {
                hollowedRegion = new Region();
                List<Entity> internalEntities = Mio.Summoner.Entities(HollowedRegionIds);


                Region internalRegion;
                DBObjectCollection dboCollection = new DBObjectCollection();

                foreach (var entity in internalEntities)
                {
                    // Each entity is converted on its own, so one that fails does not stop the
                    // others from being cut out.
                    if (TryConvertToRegion(out internalRegion, entity))
                    {
                        outLine.BooleanOperation(BooleanOperationType.BoolSubtract, internalRegion);
                    }
                }

                // Assigns the same reference, replacing the blank Region made on entry.
                hollowedRegion = outLine;

            }

            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
            catch (Exception e)
            {
                throw new JulietException(Errors.InvalidRegionElements, e);
            }
        }

        #endregion
    }
}
