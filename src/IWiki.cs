using System;

namespace Telerik.Wiki.Data
{
    /// <summary>
    /// A wiki kept by an <see cref="IWikiProvider"/>.
    /// </summary>
    public interface IWiki
    {
        Guid ID { get; }
        string Name { get; set; }
        string Owner { get; }
        DateTime Created { get; }
    }
}
