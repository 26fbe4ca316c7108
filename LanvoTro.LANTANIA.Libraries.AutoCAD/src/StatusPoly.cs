namespace LanvoTro.LANTANIA.Libraries.AutoCAD
{
    /// <summary>
    /// The result of tracing a lot outline, stored as its integer value. Failed is the default, so a
    /// lot with no result is traced again.
    /// </summary>
    public enum StatusPoly
    {
        Failed = 0,
        Succeed = 1
    }
}
