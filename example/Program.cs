/*
 * Runs one wiki command from the command line against an XmlProvider inside a hosted ASP.NET
 * application domain. Main hosts an application over the parent of the base directory and calls
 * Run on the Program instance that CreateApplicationHost returns; that instance lives in the
 * hosted domain and is reached through MarshalByRefObject. Run sets up a request with the
 * operating-system user signed in and initializes the provider with a data file under App_Data. It
 * then passes the arguments to Execute, which dispatches on the first argument and prints through
 * Print. Exit codes are 0 for success, 1 for a missing wiki or any exception, and 2 for an unknown
 * command.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Telerik.Wiki.Data;

// Does the host's part: an ASP.NET application over this folder, a request with a signed-in user,
// and an XmlProvider from configuration; then runs one command through IWikiProvider.
public class Program : MarshalByRefObject
{
    public static int Main(string[] args)
    {
        string site = AppDomain.CurrentDomain.BaseDirectory + "..";
        // The folder is created before hosting so that the provider's "~/App_Data/Wikis.xml" data
        // file has a directory to go in.
        Directory.CreateDirectory(Path.Combine(site, "App_Data"));
        Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
        return host.Run(args);
    }

    public int Run(string[] args)
    {
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", Console.Out));
        // SecurityManager.GetCurrentUserName reads this identity's name, so the request needs a
        // User before any wiki is created.
        HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(Environment.UserName), null);
        try
        {
            XmlProvider provider = new XmlProvider();
            provider.Initialize("Wikis", new NameValueCollection { { "dataFile", "~/App_Data/Wikis.xml" } });
            return Execute(provider, args);
        }
        catch (Exception e)
        {
            // Missing arguments (IndexOutOfRangeException) and malformed IDs (FormatException)
            // from Execute also end up here, as a message and exit code 1.
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    private static int Execute(XmlProvider provider, string[] args)
    {
        IWikiProvider wikis = provider;
        // With no arguments the switch sees "", matches no case and falls through to the usage
        // text, which returns 2.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "create":
                IWiki wiki = wikis.CreateWiki(args[1]);
                wikis.SaveWiki(wiki);
                return Print(wiki);
            case "rename":
                wiki = wikis.GetWiki(new Guid(args[1]));
                if (wiki == null)
                {
                    return Print(null);
                }
                wiki.Name = args[2];
                wikis.SaveWiki(wiki);
                return Print(wiki);
            case "list":
                int total = 0;
                // A FROM argument also requires MAX, or args[2] throws. SORT is optional and
                // becomes null when it is absent.
                IList list = args.Length > 1
                    ? wikis.GetWikis(int.Parse(args[1]), int.Parse(args[2]), ref total, args.Length > 3 ? args[3] : null)
                    : wikis.GetWikis();
                foreach (IWiki item in list)
                {
                    Print(item);
                }
                // Only the paged call fills total. For example, "list 1 2" over five wikis prints
                // "2 of 5"; a plain "list" prints the count twice.
                Console.WriteLine("{0} of {1}", list.Count, args.Length > 1 ? total : list.Count);
                return 0;
            case "get":
                Guid id;
                // An argument that parses as a GUID is always looked up as an ID and never as a
                // name.
                return Print(Guid.TryParse(args[1], out id) ? wikis.GetWiki(id) : wikis.GetWiki(args[1]));
            case "count":
                Console.WriteLine(wikis.SelectCount());
                return 0;
            case "delete":
                wikis.DeleteWiki(new Guid(args[1]));
                Console.WriteLine("Deleted " + args[1]);
                return 0;
            case "template":
                Control container = new Control();
                provider.SelectContentDialogLayoutTemplate.InstantiateIn(container);
                container.RenderControl(new HtmlTextWriter(Console.Out));
                return 0;
        }
        Console.Error.WriteLine("Commands: create NAME | rename ID NAME | list [FROM MAX [SORT]] | get ID-or-NAME | count | delete ID | template");
        return 2;
    }

    private static int Print(IWiki wiki)
    {
        if (wiki == null)
        {
            Console.Error.WriteLine("No such wiki.");
            return 1;
        }
        Console.WriteLine("{0}  {1}  {2}  {3:s}", wiki.ID, wiki.Name, wiki.Owner, wiki.Created);
        return 0;
    }
}
