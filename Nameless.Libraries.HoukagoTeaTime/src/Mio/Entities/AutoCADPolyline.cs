using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Mio.Entities
{
    /// <summary>
    /// Offers features to work with a `Polyline` in AutoCAD. See `Autodesk.AutoCAD.DatabaseServices.Polyline.
    /// </summary>
    public class AutoCADPolyline
    {
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio.Entities";
        private const string ClassName = "AutoCADPolyline";
        private const string Version = "1.0.0";
        /// <summary>
        /// Builds a new NamelessDefinition on every read, so callers never share one instance.
        /// </summary>
        public static NamelessDefinition ClassDefinition
        {
            get
            {
                return new NamelessDefinition(Namespace, ClassName, Version);
            }
        }
        /// <summary>
        /// If _pl_ is not closed, it gets closed.
        /// </summary>
        /// <param name="pl">The polyline to be checked and eventually closed.</param>
        public static void ClosePolyline(Polyline pl)
        {

            // Checked before the transaction so that an already closed polyline never starts one.
            if (!pl.Closed)
            {
                TransactionMoment<Polyline, EmptyMio> instance = new TransactionMoment<Polyline, EmptyMio>(ClosePolylineTransactionMoment, Errors.CanNotClosePolyline);
                instance.Run(pl);
            }
        }

        /// <summary>
        /// Computes the signed area of a polyline.
        /// </summary>
        /// <remarks>
        /// The area is negative for clockwise orientation, else positive.
        /// </remarks>
        /// <param name="pl"> `Polyline` to be calculated.</param>
        /// <returns> An `double` signed area of the polyline.</returns>
        public static double SignedArea(Polyline pl)
        {
            Point3dCollection vertices = PointTools.ExtractPolylineVertices(pl);
            // Coordinates are taken relative to this midpoint. The shoelace sum does not change
            // under translation, and smaller offsets keep the products small.
            Point3d midPoint = PointTools.GetMidPoint(pl);
            double x0 = midPoint.X;
            double y0 = midPoint.Y;

            // Only X and Y are compared. When the last vertex differs from the first, the first
            // vertex is appended so the closing edge enters the sum.
            if (pl.GetPoint2dAt(pl.NumberOfVertices - 1) != pl.GetPoint2dAt(0))
                {
                vertices.Add(pl.GetPoint3dAt(0));
            }
            double signedArea = 0.0;

            // Shoelace sum over straight segments between consecutive vertices. Example: the unit
            // square (0,0),(1,0),(1,1),(0,1) sums to 2, which halves to +1 for counterclockwise
            // order. The reverse order gives -1.
            for (int i = 1; i < vertices.Count; i++)
            {
                signedArea += (vertices[i - 1].X - x0) * (vertices[i].Y - y0) - (vertices[i - 1].Y - y0) * (vertices[i].X - x0);
            }

            signedArea = signedArea / 2.0;
            return signedArea;

        }

        /// <summary>
        /// Closes a polyline.
        /// </summary>
        /// <param name="plId"> The `ObjectId` of the `Polyline` to be closed.</param>
        public static void ClosePolyline(ObjectId plId)
        {
            TransactionMoment<ObjectId, EmptyMio> instance = new TransactionMoment<ObjectId, EmptyMio>(ClosePolylineTransactionMoment, Errors.CanNotClosePolyline);
            instance.Run(plId);
        }
        private static EmptyMio ClosePolylineTransactionMoment(Document currentDoc, Transaction tr, params Polyline[] data)
        {
            // Reopened by ObjectId for write so the change goes through the current transaction,
            // not through the passed-in object. Only data[0] is used.
            Polyline currentPl = (Polyline)data[0].ObjectId.GetObject(OpenMode.ForWrite);
            currentPl.Closed = true;
            return new EmptyMio();
        }
        private static EmptyMio ClosePolylineTransactionMoment(Document currentDoc, Transaction tr, params ObjectId[] data)
        {
            // Opened for read first and upgraded only while the polyline is still open, so an
            // already closed one is never opened for write.
            Polyline currentPl = (Polyline)data[0].GetObject(OpenMode.ForRead);
            if (!currentPl.Closed)
            {
                currentPl.UpgradeOpen();
                currentPl.Closed = true;
            }
            return new EmptyMio();
        }
    }
}
