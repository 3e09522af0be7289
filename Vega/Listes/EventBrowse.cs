namespace Listes
{
    /// <summary>
    /// Handler signature for browse events; the data travels in EventBrowseArgs.
    /// </summary>
    public delegate void EventBrowse(object sender, EventBrowseArgs e);
}
