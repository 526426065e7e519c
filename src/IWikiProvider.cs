/*
 * Declares the storage contract for wikis: create, look up by ID or name, list all wikis or one
 * sorted page with its total, count, delete, and save.
 */
using System;
using System.Collections;

namespace Telerik.Wiki.Data
{
    /// <summary>
    /// Creates, keeps and finds wikis in permanent storage.
    /// </summary>
    public interface IWikiProvider
    {
        IWiki CreateWiki();
        IWiki CreateWiki(string name);
        IList GetWikis();
        IList GetWikis(int from, int max, ref int total, string sortExp);
        IWiki GetWiki(Guid id);
        IWiki GetWiki(string name);
        int SelectCount();
        void DeleteWiki(Guid id);
        void DeleteWiki(IWiki wiki);
        void SaveWiki(IWiki wiki);
    }
}
