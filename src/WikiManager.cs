namespace Telerik.Wiki
{
    /// <summary>
    /// The wiki module's manager; its assembly holds the embedded control templates.
    /// </summary>
    public class WikiManager
    {
    }
}
