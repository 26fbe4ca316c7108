namespace Nameless.Libraries.Yggdrasil.Lilith
{
    /// <summary>
    /// The type of no result.
    /// </summary>
    public class Nothingness
    {
    }
}
