/*
 * Represents a two-point segment tied to a reference point, which is given in 3D and stored in 2D.
 * Segments are ordered by how far that reference point lies from the segment's middle. CompareTo
 * and Compare use the same ascending rule, so sorting segments puts the one nearest its reference
 * point first.
 */
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using System;
using System.Collections;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures
{
    public class Segment : Geometry2D, IComparable, IComparer
    {
        #region Private members
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures";
        private const string CLASSNAME = "Segment";
        private const string VERSION = "1.0.0";
        private Point2d startPoint;
        private Point2d endPoint;
        private Point2d triangledPoint;
        private int index;
        #endregion


        #region Public members

        #region Properties

        public int Index
        {
            get { return index; }
        }
        
        public Point2d StartPoint
        {
            get { return this.startPoint; }
        }
        public Point2d EndPoint
        {
            get { return this.endPoint; }
        }
        public Point2d TriangledPoint
        {
            get { return this.triangledPoint; }
        }
        /// <summary>
        /// Recomputed on each read, from the point PointTools.GetMidPoint gives for the two ends.
        /// Nothing is cached, so both comparison methods repeat the work on every call.
        /// </summary>
        public double DistanceToTriangledPoint
        {
            get { return PointTools.GetMidPoint(this.startPoint, this.endPoint).GetDistanceTo(this.triangledPoint); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Start and end are stored in fields and also added, in that order, to the base vertex
        /// collection; index defaults to 0 when omitted.
        /// </summary>
        public Segment(Point2d startPt, Point2d endPt, Point3d triangledPt, int index = 0) : base(new Point2dCollection(2))
        {
            this.ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            this.ClassDefinition.SetMethodName("Segment::Constructor");
            this.startPoint = startPt;
            this.endPoint = endPt;
            this.VertexCollection.Add(this.startPoint);
            this.VertexCollection.Add(this.endPoint);
            this.index = index;
            this.triangledPoint = PointTools.Point3Dto2D(triangledPt);
        }
        #endregion
        #endregion


        #region Static methods
        #endregion


        #region Private methods
        #endregion


        #region Public Methods
        /// <summary>
        /// Casts obj to Segment, so any other type throws InvalidCastException, and null throws
        /// when its distance is read. Example: distances 3.0 and 5.0 return -1, putting this
        /// segment first. A NaN distance fails both tests and compares equal to everything.
        /// </summary>
        public int CompareTo(object obj)
        {
            
            this.ClassDefinition.SetMethodName("CompareTo::int");

            Segment compareSegment = (Segment)obj;

            if (this.DistanceToTriangledPoint > compareSegment.DistanceToTriangledPoint)
            {
                return 1;
            }

            else if (this.DistanceToTriangledPoint < compareSegment.DistanceToTriangledPoint)
            {
                return -1;
            }

            else
            {
                return 0;
            }

        }



        /// <summary>
        /// Compares x and y by the same rule as CompareTo. This instance's own distance plays no
        /// part, so any Segment can serve as the comparer.
        /// </summary>
        public int Compare(object x, object y)
        {
            this.ClassDefinition.SetMethodName("Compare::int");
            Segment segmentX = (Segment)x;
            Segment segmentY = (Segment)y;

            if (segmentX.DistanceToTriangledPoint > segmentY.DistanceToTriangledPoint)
            {
                return 1;
            }

            else if (segmentX.DistanceToTriangledPoint < segmentY.DistanceToTriangledPoint)
            {
                return -1;
            }

            else
            {
                return 0;
            }
        }
        #endregion


    }
}
