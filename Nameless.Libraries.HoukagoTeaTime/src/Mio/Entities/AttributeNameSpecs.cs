namespace Nameless.Libraries.HoukagoTeaTime.Mio.Entities
{
    /// <summary>
    /// How an attribute tag is matched: exactly, ignoring case, or as a part of the tag.
    /// </summary>
    public enum AttributeNameSpecs
    {
        Same,
        CaseNotSensitive,
        Like
    }
}
