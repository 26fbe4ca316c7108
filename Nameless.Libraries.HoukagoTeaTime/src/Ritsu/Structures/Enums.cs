namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures
{
    /// <summary>
    /// The order in which points are sorted.
    /// </summary>
    public enum OrderType
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// The coordinate and the sense in which two points are compared.
    /// </summary>
    public enum ComparePointType
    {
        BiggestX,
        BiggestY,
        SmallestX,
        SmallestY
    }

    /// <summary>
    /// The end from which a segment is extended.
    /// </summary>
    public enum ExtendBy
    {
        StartPoint,
        EndPoint
    }

    /// <summary>
    /// The direction in which a polyline's vertices run.
    /// </summary>
    public enum ClockwiseDirection
    {
        CW,
        CCW,
        Clockwise = CW
    }

    /// <summary>
    /// A coordinate axis.
    /// </summary>
    public enum Axial
    {
        X,
        Y
    }

    /// <summary>
    /// The orientation of a line.
    /// </summary>
    public enum Orientation
    {
        Horizontal,
        Vertical,
        Inclined
    }

    /// <summary>
    /// The unit of an angle.
    /// </summary>
    public enum AngleType
    {
        Radians,
        Degree
    }

    /// <summary>
    /// The dimensions of a vector.
    /// </summary>
    public enum VectorType
    {
        XY,
        XYZ
    }

    /// <summary>
    /// The sense of an orthogonal vector.
    /// </summary>
    public enum VectorFlow
    {
        Possitive,
        Negative
    }
}
