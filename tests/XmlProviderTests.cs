/*
 * Tests XmlProvider through IWikiProvider, storing data in a new temporary folder per test
 * instance that is set up as the application root. Each instance also starts a request signed in
 * as "ann". Start builds a new provider every time it is called. Calling Start again after saving
 * therefore checks what reached the data file, not what the first provider holds in memory. Save
 * creates a named wiki and saves it at once, as Program does for its create command.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Telerik.Wiki.Data;
using Xunit;

public class XmlProviderTests
{
    /// <summary>
    /// Each test instance gets its own GUID-named folder, so one test's data file never shows up in
    /// another.
    /// </summary>
    private readonly string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    // As the host does: a request with a signed-in user, then the provider from its configuration.
    public XmlProviderTests()
    {
        Directory.CreateDirectory(site);
        // These domain settings give the test's domain an application path and virtual path, so
        // "~/Wikis.xml" in Start can resolve to this folder without an ApplicationHost.
        AppDomain.CurrentDomain.SetData(".appPath", site);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".hostingVirtualPath", "/");
        AppDomain.CurrentDomain.SetData(".hostingInstallDir", site);
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
        // "ann" is the name the tests expect to see later as a saved wiki's Owner.
        HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("ann"), null);
    }

    private static XmlProvider Start()
    {
        XmlProvider provider = new XmlProvider();
        provider.Initialize("Wikis", new NameValueCollection { { "dataFile", "~/Wikis.xml" } });
        return provider;
    }

    private static IWiki Save(IWikiProvider provider, string name)
    {
        IWiki wiki = provider.CreateWiki(name);
        provider.SaveWiki(wiki);
        return wiki;
    }

    [Fact]
    public void CreatesTheMissingFileAndLoadsSavedWikisFromIt()
    {
        IWikiProvider provider = Start();
        Assert.True(File.Exists(Path.Combine(site, "Wikis.xml")));
        Assert.Equal(0, provider.SelectCount());
        IWiki wiki = Save(provider, "Alpha");

        IWiki loaded = Start().GetWiki(wiki.ID);
        Assert.Equal("Alpha", loaded.Name);
        Assert.Equal("ann", loaded.Owner);
        Assert.Equal(1, Start().SelectCount());

        // Requests share the provider and save at the same time.
        HttpContext request = HttpContext.Current;
        // Each iteration sets HttpContext.Current itself so that every worker thread has the
        // request. One hundred concurrent saves plus Alpha should leave 101 wikis in the file.
        System.Threading.Tasks.Parallel.For(0, 100, i => { HttpContext.Current = request; Save(provider, "w" + i); });
        Assert.Equal(101, Start().SelectCount());
    }

    [Fact]
    public void SavesAnEditedWikiInPlace()
    {
        IWikiProvider provider = Start();
        IWiki wiki = provider.GetWiki(Save(provider, "Alpha").ID);
        wiki.Name = "Beta";
        provider.SaveWiki(wiki);

        IWikiProvider reloaded = Start();
        Assert.Equal(1, reloaded.SelectCount());
        Assert.Equal("Beta", reloaded.GetWiki(wiki.ID).Name);
    }

    [Fact]
    public void ListsAllOrOnePageInSortOrderWithTheTotal()
    {
        IWikiProvider provider = Start();
        foreach (string name in new[] { "e", "c", "a", "d", "b" })
        {
            Save(provider, name);
        }

        Assert.Equal(5, provider.GetWikis().Count);
        int total = 0;
        // Sorting by Name DESC gives e, d, c, b, a. Skipping 1 and taking 2 yields d and c, while
        // total still counts all 5.
        var page = provider.GetWikis(1, 2, ref total, "Name DESC");
        Assert.Equal(5, total);
        Assert.Equal(new[] { "d", "c" }, new[] { ((IWiki)page[0]).Name, ((IWiki)page[1]).Name });
        // A max of 0 is expected to mean no limit: skipping 3 of a to e leaves d and e, so the
        // page holds 2.
        Assert.Equal(2, provider.GetWikis(3, 0, ref total, "Name").Count);
        // Starting at 4 leaves only e, even though max asks for 5.
        Assert.Equal("e", ((IWiki)provider.GetWikis(4, 5, ref total, "Name")[0]).Name);
    }

    [Fact]
    public void GetsByIdOrNameAndNothingForUnknownOnes()
    {
        IWikiProvider provider = Start();
        IWiki wiki = Save(provider, "Ann's wiki");

        Assert.Equal(wiki.ID, provider.GetWiki("Ann's wiki").ID);
        Assert.Equal("Ann's wiki", provider.GetWiki(wiki.ID).Name);
        Assert.Null(provider.GetWiki("Bob's wiki"));
        Assert.Null(provider.GetWiki(Guid.NewGuid()));
        // Both an unknown ID and the empty GUID are expected to give null rather than throw.
        Assert.Null(provider.GetWiki(Guid.Empty));
    }

    [Fact]
    public void DeletesByIdOrByObjectFromALoadedFile()
    {
        IWikiProvider provider = Start();
        IWiki first = Save(provider, "Alpha");
        Save(provider, "Beta");
        Save(provider, "Gamma");

        provider = Start();
        provider.DeleteWiki(first.ID);
        provider.DeleteWiki(provider.GetWiki("Beta"));
        Assert.Equal(1, provider.SelectCount());
        Assert.Equal("Gamma", ((IWiki)provider.GetWikis()[0]).Name);
        Assert.Equal(1, Start().SelectCount());
        // Deleting an ID that is already gone is expected to throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => provider.DeleteWiki(first.ID));
    }

    private class OtherWiki : IWiki
    {
        /// <summary>
        /// The wiki does not come from the provider's table, and each read of ID returns a
        /// different GUID.
        /// </summary>
        public Guid ID { get { return Guid.NewGuid(); } }
        public string Name { get; set; }
        public string Owner { get { return null; } }
        public DateTime Created { get { return DateTime.Now; } }
    }

    [Fact]
    public void RejectsNullAndForeignWikis()
    {
        IWikiProvider provider = Start();
        Assert.Throws<ArgumentNullException>(() => provider.SaveWiki(null));
        Assert.Throws<ArgumentNullException>(() => provider.DeleteWiki((IWiki)null));
        // The NotSupportedException message is expected to name the foreign type.
        Assert.Contains("OtherWiki", Assert.Throws<NotSupportedException>(() => provider.SaveWiki(new OtherWiki())).Message);
        Assert.Throws<NotSupportedException>(() => provider.DeleteWiki(new OtherWiki()));
    }

    [Fact]
    public void GivesTheSelectContentDialogTemplate()
    {
        Control container = new Control();
        Start().SelectContentDialogLayoutTemplate.InstantiateIn(container);
        StringWriter text = new StringWriter();
        container.RenderControl(new HtmlTextWriter(text));
        // The rendered template markup is expected to contain this text.
        Assert.Contains("Select a wiki", text.ToString());
    }
}
