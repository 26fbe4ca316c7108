namespace Nameless.Libraries.HoukagoTeaTime.Yui.Structures
{
    /// <summary>
    /// How the entities of a selection are taken: picked on screen by the user, or all of them.
    /// </summary>
    public enum SelectionType
    {
        OnScreen,
        All
    }
}
