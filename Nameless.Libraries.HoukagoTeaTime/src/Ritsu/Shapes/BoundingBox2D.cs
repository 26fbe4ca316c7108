/*
 * Holds an axis-aligned rectangle as min, max and mid points plus four corner vertices in the
 * inherited VertexCollection, built from an entity's extents or from two points with coordinates
 * rounded to 4 decimals. UpdateBoxSize scales this box about its midpoint in place, while ScaleBox
 * builds and returns a new scaled box. The static GetBoundingPoints merges the extents of many
 * entities into one min and max pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    public class BoundingBox2D : Geometry2D
    {
        #region Private Constant Fields
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";
        private const string CLASSNAME = "BoundingBox";
        private const string VERSION = "1.0.0"; 
        #endregion
        #region Private Variables
        /// <summary>
        /// midPoint comes from PointTools.GetMidPoint of the two corners and is the pivot for both
        /// scaling methods; UpdateBoxSize leaves it unchanged.
        /// </summary>
        private Point2d minPoint;
        private Point2d maxPoint;
        private Point2d midPoint;
        #endregion

        #region Public Properties
        public Point2d MinPoint { get { return minPoint; } }
        public Point2d MaxPoint { get { return maxPoint; } }
        public Point2d MidPoint { get { return midPoint; } } 
        #endregion

        /// <summary>
        /// Only X and Y of the entity's GeometricExtents are kept, each rounded to 4 decimals.
        /// </summary>
        public BoundingBox2D(Entity ent) : base(new Point2dCollection(4))
        {
            ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            ClassDefinition.SetMethodName("BoundingBox::Constructor");

            double minX, minY, maxX;
            double maxY = 0;
            minX = System.Math.Round(ent.GeometricExtents.MinPoint.X, 4);
            minY = System.Math.Round(ent.GeometricExtents.MinPoint.Y, 4);

            maxX = System.Math.Round(ent.GeometricExtents.MaxPoint.X, 4);
            maxY = System.Math.Round(ent.GeometricExtents.MaxPoint.Y, 4);


            minPoint = new Point2d(minX, minY);
            maxPoint = new Point2d(maxX, maxY);

            midPoint = PointTools.GetMidPoint(minPoint, maxPoint);
            // Vertices run counter-clockwise from the minimum corner; UpdateBoxSize rewrites them
            // by these same indexes.
            VertexCollection.Add(new Point2d(minX, minY));
            VertexCollection.Add(new Point2d(maxX, minY));
            VertexCollection.Add(new Point2d(maxX, maxY));
            VertexCollection.Add(new Point2d(minX, maxY));
        }
        /// <summary>
        /// The points are used as given and never swapped, so a minPt above or right of maxPt stays
        /// that way in the stored corners.
        /// </summary>
        public BoundingBox2D(Point2d minPt, Point2d maxPt) :base(new Point2dCollection(4))
        {
            ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            ClassDefinition.SetMethodName("BoundingBox::Constructor");

            double minX, minY, maxX;
            double maxY = 0;

            minX = System.Math.Round(minPt.X, 4);
            minY = System.Math.Round(minPt.Y, 4);

            maxX = System.Math.Round(maxPt.X, 4);
            maxY = System.Math.Round(maxPt.Y, 4);

            minPoint = new Point2d(minX, minY);
            maxPoint = new Point2d(maxX, maxY);

            midPoint = PointTools.GetMidPoint(minPoint, maxPoint);
            VertexCollection.Add(new Point2d(minX, minY));
            VertexCollection.Add(new Point2d(maxX, minY));
            VertexCollection.Add(new Point2d(maxX, maxY));
            VertexCollection.Add(new Point2d(minX, maxY));
        }
        /// <summary>
        /// This method performs an increase in scale for the current <see cref="BoundingBox2D"/> object by the amount in the <paramref name="factor"/> parameter.
        /// </summary>
        /// <param name="factor"></param>
        public void UpdateBoxSize(double factor)
        {
            this.ClassDefinition.SetMethodName($"ScaleBox({factor}):void");
            double tmid_x = this.midPoint.X;
            double tmid_y = this.midPoint.Y;

            // Each corner moves to mid + (corner - mid)·factor, e.g. (0,0)-(2,2) with mid (1,1)
            // and factor 2 becomes (-1,-1)-(3,3); a factor of 0 collapses the box onto the
            // midpoint and a negative one swaps min and max.
            minPoint = new Point2d(((minPoint.X - tmid_x) * (factor)) + tmid_x, ((minPoint.Y - tmid_y) * (factor)) + tmid_y);
            maxPoint = new Point2d(((maxPoint.X - tmid_x) * (factor)) + tmid_x, ((maxPoint.Y - tmid_y) * (factor)) + tmid_y);
            // Scaled corners are not rounded here, unlike in the constructors.
            VertexCollection[0] = minPoint;
            VertexCollection[1] = new Point2d(maxPoint.X, minPoint.Y);
            VertexCollection[2] = maxPoint;
            VertexCollection[3] = new Point2d(minPoint.X, maxPoint.Y);
        }
        /// <summary>
        /// This method performs an IncreaseScale for the current <see cref="BoundingBox2D"/> object by the amount in the <paramref name="factor"/> parameter.
        /// </summary>
        /// <param name="factor"></param>
        public BoundingBox2D ScaleBox(double factor)
        {
            this.ClassDefinition.SetMethodName($"ScaleBox({factor}):void");
            double tmid_x = this.midPoint.X;
            double tmid_y = this.midPoint.Y;

            // Same arithmetic as UpdateBoxSize, but the new box's constructor rounds the corners
            // to 4 decimals and recomputes its midpoint, and this box is left unchanged.
            Point2d scaledMin = new Point2d(((minPoint.X - tmid_x) * (factor)) + tmid_x, ((minPoint.Y - tmid_y) * (factor)) + tmid_y);
            Point2d scaledMax = new Point2d(((maxPoint.X - tmid_x) * (factor)) + tmid_x, ((maxPoint.Y - tmid_y) * (factor)) + tmid_y);
            return new BoundingBox2D(scaledMin, scaledMax);
        }
        /// <summary>
        /// An empty list yields two default points at (0,0).
        /// </summary>
        public static void GetBoundingPoints<T>(List<T> ents, out Point2d minPoint, out Point2d maxPoint) where T : Entity
        {

            List<Point2d> tMinPoints = new List<Point2d>();
            List<Point2d> tMaxPoints = new List<Point2d>();

            if (ents.Count > 0)
            {
                foreach (T ent in ents)
                {
                    // Corners pass through PointTools.Point3Dto2D without rounding.
                    tMinPoints.Add(PointTools.Point3Dto2D(ent.GeometricExtents.MinPoint));
                    tMaxPoints.Add(PointTools.Point3Dto2D(ent.GeometricExtents.MaxPoint));
                }

                // The smallest X and Y over all entities make the minimum, the largest the maximum.
                minPoint = new Point2d(tMinPoints.Min(p => p.X), tMinPoints.Min(p => p.Y));
                // X and Y are chosen separately: extents (0,0)-(1,1) and (2,-1)-(3,0) give min
                // (0,-1) and max (3,1), not any single entity's corner.
                maxPoint = new Point2d(tMaxPoints.Max(p => p.X), tMaxPoints.Max(p => p.Y));
            }
            else
            {
                minPoint = new Point2d();
                maxPoint = new Point2d();
            }
        }
    
    }
}
