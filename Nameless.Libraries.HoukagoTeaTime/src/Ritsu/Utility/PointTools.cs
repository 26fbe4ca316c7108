using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility
{
    /// <summary>Class to define numerical tools regarding Points.</summary>
    public static class PointTools
    {
        #region Class Definition

        /// <summary>Declares the namespace of the current class.</summary>
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu";

        /// <summary>Declares the current class name.</summary>
        private const string ClassName = "PointTools";

        /// <summary>Declares the version of the current class.</summary>
        private const string Version = "1.0.0";

        /// <summary>Gets how you must call the current class.</summary>
        /// <value>The class definition.</value>
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }

        #endregion

        #region Global Methods

        /// <summary>
        /// Builds a new collection and leaves the input untouched; every point loses its Z, so
        /// points that differ only in height become equal 2D points.
        /// </summary>
        public static Point2dCollection Pts3Dto2D(Point3dCollection pts)
        {
            var AcPt2DCol = new Point2dCollection();
            foreach (Point3d pt in pts)
                AcPt2DCol.Add(Point3Dto2D(pt));
            return AcPt2DCol;
        }

        /// <summary>
        /// Every point gets the same Z, so heights in the original data cannot come back through
        /// this method; an empty input gives an empty collection.
        /// </summary>
        public static Point3dCollection Pts2Dto3D(Point2dCollection pts, double defaultZValue = 0)
        {
            var AcPt3DCol = new Point3dCollection();
            foreach (var pt in pts)
                AcPt3DCol.Add(Point2Dto3D(pt, defaultZValue));
            return AcPt3DCol;
        }

        /// <summary>This function will transform a Point3d to a Point2d.</summary>
        /// <param name="pt">The Point3d that you want to convert.</param>
        /// <returns>A converted Point2d.</returns>
        public static Point2d Point3Dto2D(Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        /// <summary>This function will transform a Point2d to a Point3d.</summary>
        /// <param name="pt">The Point2d that you want to convert.</param>
        /// <param name="defaultZ">
        /// The Z value that you want to give to the new Point3d.
        /// </param>
        /// <returns>A converted Point3d.</returns>
        public static Point3d Point2Dto3D(this Point2d pt, double defaultZ = 0)
        {

            return new Point3d(pt.X, pt.Y, defaultZ);
        }

        /// <summary>This function will get the mid point between two points.</summary>
        /// <param name="pt0">The first 3D point.</param>
        /// <param name="ptf">The second 3D point.</param>
        /// <returns>The mid point between two points.</returns>
        public static Point3d GetMidPoint(Point3d pt0, Point3d ptf)
        {
            // Each axis is averaged on its own, for example (0,0,0) and (4,2,6) give (2,1,3).
            return new Point3d((pt0.X + ptf.X) / 2, (pt0.Y + ptf.Y) / 2, (pt0.Z + ptf.Z) / 2);
        }

        /// <summary>This function will get the mid point between two points.</summary>
        /// <param name="pt0">The first 2D point.</param>
        /// <param name="ptf">The second 2D point.</param>
        /// <returns>The mid point between two points.</returns>
        public static Point2d GetMidPoint(Point2d pt0, Point2d ptf)
        {
            return new Point2d((pt0.X + ptf.X) / 2, (pt0.Y + ptf.Y) / 2);
        }

        /// <summary>This function will get the mid point of a geometry object.</summary>
        /// <param name="entity">Any AutoCAD geometry object.</param>
        /// <returns>The mid point of the current geometry.</returns>
        public static Point3d GetMidPoint(Entity entity)
        {
            // The centre of the bounding box, which is not the centroid of the shape; for an
            // L-shaped outline this point may lie outside the shape.
            var ext = entity.GeometricExtents;
            return GetMidPoint(ext.MinPoint, entity.GeometricExtents.MaxPoint);
        }

        /// <summary>This function will get the smallest point of a Point2dCollection.</summary>
        /// <param name="pts">A Point2dCollection.</param>
        /// <returns>The smallest Point2d of the current Point2dCollection.</returns>
        public static Point2d GetSmallestPoint(Point2dCollection pts)
        {
            // Sorting uses X first and then Y, so the result is the lowest X, with ties broken by
            // the lowest Y. An empty collection makes the index throw.
            return SortPoints(OrderType.Ascending, pts.ToArray())[0];
        }

        /// <summary>This function will get the biggest point of a Point2dCollection.</summary>
        /// <param name="pts">A Point2dCollection.</param>
        /// <returns>The biggest Point2d of the current Point2dCollection.</returns>
        public static Point2d GetBiggestPoint(Point2dCollection pts)
        {
            // Mirror of the smallest point: highest X, then highest Y on a tie. It throws on an
            // empty collection as well.
            return SortPoints(OrderType.Descending, pts.ToArray())[0];
        }

        /// <summary>This function will compare two Point2d's and return the biggest or the smallest one.</summary>
        /// <param name="ptA">The first Point2d.</param>
        /// <param name="ptB">The second Point2d.</param>
        /// <param name="CompareData">
        /// An enumerator to decide if the function must return the
        /// biggest or the smallest Point2d.
        /// </param>
        /// <returns>Biggest or smallest Point2d between ptA and ptB.</returns>
        public static Point2d ComparePoints(Point2d ptA, Point2d ptB, ComparePointType CompareData)
        {
            // Exactly equal points give ptA back before any axis test is made.
            if (ptA == ptB) return ptA;

            switch (CompareData)
            {
                case ComparePointType.BiggestX:
                    return ptA.X > ptB.X ? ptA : ptB;
                case ComparePointType.BiggestY:
                    return ptA.Y > ptB.Y ? ptA : ptB;
                case ComparePointType.SmallestX:
                    return ptA.X < ptB.X ? ptA : ptB;
                // Any value other than the three named cases falls through to the smallest-Y
                // comparison. On a tie along the compared axis, ptB is returned.
                default:
                    return ptA.Y < ptB.Y ? ptA : ptB;
            }
        }

        /// <summary>This function will compare two Point3d's and return the biggest or the smallest one.</summary>
        /// <param name="ptA">The first Point3d.</param>
        /// <param name="ptB">The second Point3d.</param>
        /// <param name="CompareData">
        /// An enumerator to decide if the function must return the
        /// biggest or the smallest Point3d.
        /// </param>
        /// <returns>Biggest or smallest Point3d between ptA and ptB.</returns>
        public static Point3d ComparePoints(Point3d ptA, Point3d ptB, ComparePointType CompareData)
        {
            // Same rule as the 2D overload; Z never takes part in the comparison.
            if (ptA == ptB) return ptA;

            switch (CompareData)
            {
                case ComparePointType.BiggestX:
                    return ptA.X > ptB.X ? ptA : ptB;
                case ComparePointType.BiggestY:
                    return ptA.Y > ptB.Y ? ptA : ptB;
                case ComparePointType.SmallestX:
                    return ptA.X < ptB.X ? ptA : ptB;
                default:
                    return ptA.Y < ptB.Y ? ptA : ptB;
            }
        }

        /// <summary>This method will add the desired points to the desired point collection.</summary>
        /// <param name="ptColl">The main Point2dCollection.</param>
        /// <param name="pts">
        /// A Params of Point2ds collection to be inserted on the main
        /// collection.
        /// </param>
        public static void AddPoints(ref Point2dCollection ptColl, params Point2d[] pts)
        {
            // The collection is changed in place, so the ref is not needed for the added points to
            // show up at the caller.
            foreach (var point in pts)
                ptColl.Add(point);
        }

        /// <summary>This method will add the desired points to the desired point collection.</summary>
        /// <param name="ptColl">The main Point3dCollection.</param>
        /// <param name="pts">
        /// A Params of Point3ds collection to be inserted on the main
        /// collection.
        /// </param>
        public static void AddPoints(ref Point3dCollection ptColl, params Point3d[] pts)
        {
            foreach (var point in pts)
                ptColl.Add(point);
        }

        /// <summary>This function will calculate the distance between thow or more points.</summary>
        /// <param name="pts">The Point3ds that you want the function to iterate throught.</param>
        /// <returns>The cumulative vertex distance from all the points.</returns>
        public static double GetDistance(params Point3d[] pts)
        {
            var distance = 0.0;
            // Sums the path length through the points in the given order, not the span between
            // first and last; (0,0,0),(3,4,0),(3,4,12) gives 5 + 12 = 17. Fewer than two points
            // gives 0.
            for (var i = 1; i < pts.Length; i++)
                distance += pts[i - 1].DistanceTo(pts[i]);
            return distance;
        }

        /// <summary>This function will calculate the distance between thow or more points.</summary>
        /// <param name="pts">The Point2ds that you want the function to iterate throught.</param>
        /// <returns>The cumulative vertex distance from all the points.</returns>
        public static double GetDistance(params Point2d[] pts)
        {
            var distance = 0.0;
            // Same path sum in 2D; fewer than two points gives 0.
            for (var i = 1; i < pts.Length; i++)
                distance += pts[i - 1].GetDistanceTo(pts[i]);
            return distance;
        }

        /// <summary>
        /// This function will get the smallest distance of all the points on the
        /// desired collection in relation to the desired point.
        /// </summary>
        /// <param name="basePoint">The base point.</param>
        /// <param name="pts">The collection that you want to find the distances to.</param>
        /// <returns>The smallest distance from the base point to the desired collection.</returns>
        public static double GetSmallestDistance(Point3d basePoint, Point3dCollection pts)
        {
            // The first point is read before any count check, so an empty collection throws here
            // and does not give a default value.
            var smallestDistance = basePoint.DistanceTo(pts[0]);
            for (var i = 1; i < pts.Count; i++)
            {
                var newDistance = basePoint.DistanceTo(pts[i]);
                if (newDistance < smallestDistance)
                    smallestDistance = newDistance;
            }
            return smallestDistance;
        }

        /// <summary>This method will sort points that are placed on a Params of Point2d.</summary>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <param name="pts">
        /// A Params of Point2d.  Use the "param point2d[]" to create one
        /// on the fly.
        /// </param>
        /// <returns>A ordered (Ascending or Descending) Point2dCollection.</returns>
        public static Point2dCollection SortPoints(OrderType orderIn, params Point2d[] pts)
        {
            var pt2dCol = new Point2dCollection();

            // The sort is stable, and its key is X, then Y (then Z for 3D points). Descending
            // reverses every key.
            foreach (var point in MergeSort(pts.ToList(), orderIn))
                pt2dCol.Add(point);

            return pt2dCol;
        }

        /// <summary>This method will sort points that are placed on a Params of Point3d.</summary>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <param name="pts">
        /// A Params of Point3d.  Use the "param point3d[]" to create one
        /// on the fly.
        /// </param>
        /// <returns>A ordered (Ascending or Descending) Point3dCollection.</returns>
        public static Point3dCollection SortPoints(OrderType orderIn, params Point3d[] pts)
        {
            var pt3dCol = new Point3dCollection();

            foreach (var point in MergeSort(pts.ToList(), orderIn))
                pt3dCol.Add(point);

            return pt3dCol;
        }

        /// <summary>
        /// This function is a tool to format a 2D point into a readable
        /// string format.
        /// </summary>
        /// <param name="pt">The desired 2D Point.</param>
        /// <param name="numDecimals">Number of decimals that you want to use.</param>
        /// <returns>The shown point as string.</returns>
        public static string FormatPoint(this Point2d pt, int numDecimals)
        {
            // Math.Round uses banker's rounding by default, so 2.5 with 0 decimals prints as 2.
            // numDecimals must be between 0 and 15 or Math.Round throws. The number text follows
            // the current culture's decimal separator.
            return ("( " + Math.Round(pt.X, numDecimals)) + ", " + Math.Round(pt.Y, numDecimals) + " )";
        }


        /// <summary>
        /// This function is a tool to format a 3D point into a readable
        /// string format.
        /// </summary>
        /// <param name="pt">The desired 3D Point.</param>
        /// <param name="numDecimals">Number of decimals that you want to use.</param>
        /// <returns>The shown point as string.</returns>
        public static string FormatPoint(Point3d pt, int numDecimals)
        {
            // Same rounding and culture rules as the 2D overload, with Z added.
            return ("( " + Math.Round(pt.X, numDecimals)) + ", " + Math.Round(pt.Y, numDecimals) + ", " +
                   Math.Round(pt.Z, numDecimals) + " )";
        }

        /// <summary>This function will extract all Point3d from a polyline.</summary>
        /// <param name="polyline">The desired Polyline.</param>
        /// <returns>A full Point3dCollection from a polyline.</returns>
        public static Point3dCollection ExtractPolylineVertices(Polyline polyline)
        {
            var ptColl = new Point3dCollection();
            // Only the vertices are read; bulges are ignored, and a closed polyline does not
            // repeat its first vertex at the end.
            for (var i = 0; i < polyline.NumberOfVertices; i++)
            {
                var point = polyline.GetPoint3dAt(i);
                ptColl.Add(point);
            }
            return ptColl;
        }

        /// <summary>This function will extract all Point3d from a polyline.</summary>
        /// <param name="polyline">The desired Polyline.</param>
        /// <param name="percentOfTolerance">The percent of the tolerance space. </param>
        /// <returns>A full Point3dCollection from a polyline.</returns>
        public static Point3dCollection ExtractPolylineVertices(Polyline polyline, double percentOfTolerance)
        {
            var ptColl = new Point3dCollection();
            for (var i = 0; i < polyline.NumberOfVertices; i++)
            {
                var point = polyline.GetPoint3dAt(i);
                // The first vertex within the tolerance wins, and any later vertex close to one
                // already kept is dropped. Each check scans every kept point, so the cost grows
                // with the square of the vertex count.
                if (!ContainsPoint(ptColl, point, percentOfTolerance))
                    ptColl.Add(point);
            }
            return ptColl;
        }

        /// <summary>This function returns the centroid of a given region.</summary>
        /// <remarks>
        /// If the AutoCAD Region is inclined from positive axis, the function will
        /// assume it as ON PLANE REGION.
        /// </remarks>
        /// <param name="reg">The given region.</param>
        /// <returns>The centroid of the given region.</returns>
        public static Point3d GetRegionCentroid(Region reg)
        {
            // The region is pushed out to a very thin solid so its MassProperties can supply a
            // centroid. The height is tiny, so the centroid sits very close to the region's plane.
            using (var temporarySolid = new Solid3d())
            {
                temporarySolid.Extrude(reg, 0.00001, 0);
                return temporarySolid.MassProperties.Centroid;
            }
        }
        
        #region Sorting Functions

        /// <summary>This method will perform a merge sort.</summary>
        /// <param name="pts">A list of 2ds that NEED to be sorted.</param>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <returns>An ORDERED list of Point2d.</returns>
        private static List<Point2d> MergeSort(List<Point2d> pts, OrderType orderIn)
        {
            // Lists of zero or one element return as a copy, which ends the recursion.
            if (pts.Count <= 1)
                return pts.ToList();

            // Divide and conquer
            List<Point2d> left, right;
            SplitList(pts, out left, out right);

            // Sort the halfs
            left = MergeSort(left, orderIn);
            right = MergeSort(right, orderIn);

            // Merge the sorted halfs
            pts = MergeSort(left, right, orderIn);

            return pts.ToList();
        }

        /// <summary>This method that will split a list into to sub-lists.</summary>
        /// <param name="pts">The array of points that you want the methods to cut.</param>
        /// <param name="leftList">The first (left side) divided sub-collection.</param>
        /// <param name="rightList">The second (right side) divided sub-collection.</param>
        private static void SplitList(List<Point2d> pts, out List<Point2d> leftList, out List<Point2d> rightList)
        {
            // The count is halved and then rounded with banker's rounding, so for 5 items, 2.5
            // rounds to 2, and for 3 items, 1.5 rounds to 2. Either way both halves are non-empty
            // for any count of two or more, so the recursion always ends.
            var middle = (int) Math.Round(pts.Count / 2f);
            leftList = new List<Point2d>(middle);
            rightList = new List<Point2d>(pts.Count - middle);

            for (var i = 0; i < pts.Count; i++)
            {
                if (i < middle)
                    leftList.Add(pts[i]);
                else
                    rightList.Add(pts[i]);
            }
        }

        /// <summary>This method that will perform the merged sort.</summary>
        /// <param name="leftList">The list that we need to sort.</param>
        /// <param name="rightList">The list that we need to sort.</param>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <returns>An ORDERED list of Point2d.</returns>
        private static List<Point2d> MergeSort(List<Point2d> leftList, List<Point2d> rightList, OrderType orderIn)
        {
            // Elements are taken off the front of both lists, which empties the caller's halves as
            // they are consumed.
            var finalResult = new List<Point2d>(leftList.Count + rightList.Count);

            while (leftList.Count > 0 || rightList.Count > 0)
            {
                if (orderIn == OrderType.Ascending && leftList.Count > 0 && rightList.Count > 0)
                {
                    // Ascending order ranks by X, with Y deciding only when the X values are
                    // exactly equal. Fully equal points take the right one first, so equal keys
                    // are not kept in input order.
                    if (leftList[0].X < rightList[0].X) // Check if X of the first point on the left side is smaller than the X of the first point on the right side.
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].X > rightList[0].X) // Check if X of the first point on the left side is bigger than the X of the first point on the right side.
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Y < rightList[0].Y) // Check if Y of the first point on the left side is smaller than the Y of the first point on the right side.
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else // If all else was false, add the first point of the right side.
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                }
                else if (orderIn == OrderType.Descending && leftList.Count > 0 && rightList.Count > 0)
                {
                    // Descending order is the mirror: bigger X first, then bigger Y, and exact
                    // ties go to the right side.
                    if (leftList[0].X > rightList[0].X)
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].X < rightList[0].X)
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Y > rightList[0].Y)
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                }
                else if (leftList.Count > 0)
                {
                    finalResult.Add(leftList[0]);
                    leftList.RemoveAt(0);
                }
                else if (rightList.Count > 0)
                {
                    finalResult.Add(rightList[0]);
                    rightList.RemoveAt(0);
                }
            }

            return finalResult;
        }

        /// <summary>This method will perform a merge sort.</summary>
        /// <param name="pts">A list of 3ds that NEED to be sorted.</param>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <returns>An ORDERED list of Point3d.</returns>
        private static List<Point3d> MergeSort(List<Point3d> pts, OrderType orderIn)
        {
            // Same recursion as the 2D overload, with Z as a third key.
            if (pts.Count <= 1)
                return pts.ToList();

            // Divide and conquer
            List<Point3d> left, right;
            SplitList(pts, out left, out right);

            // Sort the halfs
            left = MergeSort(left, orderIn);
            right = MergeSort(right, orderIn);

            // Merge the sorted halfs
            pts = MergeSort(left, right, orderIn);

            return pts.ToList();
        }

        /// <summary>This method that will split a list into to sub-lists.</summary>
        /// <param name="pts">The array of points that you want the methods to cut.</param>
        /// <param name="leftList">The first (left side) divided sub-collection.</param>
        /// <param name="rightList">The second (right side) divided sub-collection.</param>
        private static void SplitList(List<Point3d> pts, out List<Point3d> leftList, out List<Point3d> rightList)
        {
            // Same banker's-rounding split as the 2D overload.
            var middle = (int) Math.Round(pts.Count / 2f);
            leftList = new List<Point3d>(middle);
            rightList = new List<Point3d>(pts.Count - middle);

            for (var i = 0; i < pts.Count; i++)
            {
                if (i < middle)
                    leftList.Add(pts[i]);
                else
                    rightList.Add(pts[i]);
            }
        }

        /// <summary>This method that will perform the merged sort.</summary>
        /// <param name="leftList">The list that we need to sort.</param>
        /// <param name="rightList">The list that we need to sort.</param>
        /// <param name="orderIn">Order of sortation (Ascending or Descending).</param>
        /// <returns>An ORDERED list of Point3d.</returns>
        private static List<Point3d> MergeSort(List<Point3d> leftList, List<Point3d> rightList, OrderType orderIn)
        {
            // Compares X, then Y, then Z; only points equal on all three axes fall to the
            // right-side branch.
            var finalResult = new List<Point3d>(leftList.Count + rightList.Count);

            while (leftList.Count > 0 || rightList.Count > 0)
            {
                if (orderIn == OrderType.Ascending && leftList.Count > 0 && rightList.Count > 0)
                {
                    if (leftList[0].X < rightList[0].X) // Check if X of the first point on the left side is smaller than the X of the first point on the right side.
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].X > rightList[0].X) // Check if X of the first point on the left side is bigger than the X of the first point on the right side.
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Y < rightList[0].Y) // Check if Y of the first point on the left side is smaller than the Y of the first point on the right side.
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].Y > rightList[0].Y) // Check if Y of the first point on the left side is bigger than the Y of the first point on the right side.
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Z < rightList[0].Z) // Check if Z of the first point on the left side is smaller than the Z of the first point on the right side.
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else // If all else was false, add the first point of the right side.
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                }
                else if (orderIn == OrderType.Descending && leftList.Count > 0 && rightList.Count > 0)
                {
                    // Descending mirror of the three-key comparison.
                    if (leftList[0].X > rightList[0].X)
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].X < rightList[0].X)
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Y > rightList[0].Y)
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else if (leftList[0].Y < rightList[0].Y)
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                    else if (leftList[0].Z > rightList[0].Z)
                    {
                        finalResult.Add(leftList[0]);
                        leftList.RemoveAt(0);
                    }
                    else
                    {
                        finalResult.Add(rightList[0]);
                        rightList.RemoveAt(0);
                    }
                }
                else if (leftList.Count > 0)
                {
                    finalResult.Add(leftList[0]);
                    leftList.RemoveAt(0);
                }
                else if (rightList.Count > 0)
                {
                    finalResult.Add(rightList[0]);
                    rightList.RemoveAt(0);
                }
            }

            return finalResult;
        }

        #endregion

        /// <summary>This method will get a average point of a collection of points.</summary>
        /// <param name="pts">The collection that you want the function to verify.</param>
        /// <returns>Point3d that represents the average Point3d of the Point3dCollection.</returns>
        public static Point3d GetAveragePoint(Point3dCollection pts)
        {
            var averagePoint = new Point3d(0, 0, 0);
            // An empty collection divides 0 by 0 here and gives a point of NaN coordinates, not an
            // exception.
            double ptCount = pts.Count;
            foreach (Point3d pt in pts)
                averagePoint = new Point3d(averagePoint.X + pt.X, averagePoint.Y + pt.Y, averagePoint.Z + pt.Z);
            return new Point3d(averagePoint.X/ptCount, averagePoint.Y/ptCount, averagePoint.Z/ptCount);
        }

        /// <summary>
        /// This method will tell if a point3dCollection contains a given point on a
        /// given range.
        /// </summary>
        /// <param name="pts">The collection that you want the function to verify.</param>
        /// <param name="pt">The point that you want the function to find if any pt on the collection is like it.</param>
        /// <param name="range">
        /// The range that you want the function to consider if both
        /// points are equal.
        /// </param>
        /// <returns>Return true if the pt do exists on the collection, and false if it not exists.</returns>
        public static bool ContainsPoint(Point3dCollection pts, Point3d pt, double range)
        {
            var retVal = false;
            foreach (Point3d existingPt in pts)
            {
                if (ComparePoint(existingPt, pt, range))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// This method will tell if both points are the same or not on a given
        /// range.
        /// </summary>
        /// <param name="ptA">The first Point3d.</param>
        /// <param name="ptB">The second Point3d.</param>
        /// <param name="range">The range that you want the function to consider if both points are equal.</param>
        /// <returns>True if the points are the same, and false if they are not.</returns>
        public static bool ComparePoint(Point3d ptA, Point3d ptB, double range)
        {
            // Matches when the distance is less than or equal to range, so a range of 0 accepts
            // only coincident points.
            var testVector = new Vector(ptA, ptB);
            return testVector.Magnitude <= range;
        }

        /// <summary>
        /// This method will tell if a point2dCollection contains a given point on a
        /// given range.
        /// </summary>
        /// <param name="pts">The collection that you want the function to verify.</param>
        /// <param name="pt">The point that you want the function to find if any pt on the collection is like it.</param>
        /// <param name="range">
        /// The range that you want the function to consider if both
        /// points are equal.
        /// </param>
        /// <returns>Return true if the pt do exists on the collection, and false if it not exists.</returns>
        public static bool ContainsPoint(Point2dCollection pts, Point2d pt, double range)
        {
            var retVal = false;
            foreach (Point2d existingPt in pts)
            {
                if (ComparePoint(existingPt, pt, range))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// This method will tell if both points are the same or not on a given
        /// range.
        /// </summary>
        /// <param name="ptA">The first Point2d.</param>
        /// <param name="ptB">The second Point2d.</param>
        /// <param name="range">The range that you want the function to consider if both points are equal.</param>
        /// <returns>True if the points are the same, and false if they are not.</returns>
        public static bool ComparePoint(Point2d ptA, Point2d ptB, double range)
        {
            var testVector = new Vector(ptA, ptB);
            return testVector.Magnitude <= range;
        }

        /// <summary>This method will print all the given points on a given collection.</summary>
        /// <param name="pts">The given collection that you want to print.</param>
        /// <param name="numOfDecimals">The amount of decimals that you want this method to use.</param>
        /// <returns>All the points from the collection.</returns>
        public static string PrintPoints(Point3dCollection pts, int numOfDecimals = 5)
        {
            var text = new StringBuilder();
            for (var i = 0; i < pts.Count; i++)
            {
                text.Append(FormatPoint(pts[i], numOfDecimals));
                // Lines are joined with '\n' and no trailing newline; an empty collection gives an
                // empty string.
                if (i < pts.Count - 1) text.Append('\n');
            }
            return text.ToString();
        }

        /// <summary>This method will print all the given points on a given collection.</summary>
        /// <param name="pts">The given collection that you want to print.</param>
        /// <param name="numOfDecimals">The amount of decimals that you want this method to use.</param>
        /// <returns>All the points from the collection.</returns>
        public static string PrintPoints(Point2dCollection pts, int numOfDecimals = 5)
        {
            var text = new StringBuilder();
            for (var i = 0; i < pts.Count; i++)
            {
                text.Append(FormatPoint(pts[i], numOfDecimals));
                if (i < pts.Count - 1) text.Append('\n');
            }
            return text.ToString();
        }

        #endregion
    }
}
