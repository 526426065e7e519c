using System;
using System.Data;
using System.IO;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Caching;
using System.Collections.Specialized;
using System.Web.UI;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.WebControls;
using Res = Telerik.Wiki.Data.Resources.Messages;
using Telerik.Wiki.Data.Resources;
using Telerik.Cms.Engine.Data;
using Telerik.Security;
using Telerik.Framework.Web;

namespace Telerik.Wiki.Data
{
    public class XmlProvider : Telerik.Cms.Engine.Data.Providers.DefaultProvider, IWikiProvider
    {
        #region Private fields
        private const string selectContentDialogTemplate = "Telerik.Wiki.Resources.ControlTemplates.Backend.SelectContentDialog.ascx";
        private string dataFile;
        private Telerik.Wiki.Data.PersistanceXml.DsWikis dataSet;

        #endregion

        #region IWikiProvider members

        /// <summary>
        /// Creates new empty <see cref="IWiki"/> instance
        /// </summary>
        public IWiki CreateWiki()
        {
            return CreateWiki(string.Empty);
        }

        /// <summary>
        /// Creates a new <see cref="IWiki"/> instance with the specified name.
        /// </summary>
        public IWiki CreateWiki(string name)
        {
            // The new row is detached; nothing is stored until SaveWiki adds it and writes the
            // file. NewRow takes its storage from the shared table, so requests take turns.
            lock (this.dataSet)
            {
                Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow wiki = this.dataSet.WikisDataTable.NewWikisDataTableRow();
                wiki.ID = Guid.NewGuid();
                wiki.Name = name;
                wiki.Owner = SecurityManager.GetCurrentUserName();
                wiki.Created = DateTime.Now;
                return wiki; 
            }
        }

        /// <summary>
        /// Returns a generic list of IWiki implementations which are available.
        /// </summary>
        public IList GetWikis()
        {
            int records = 0;
            return GetWikis(0, 0, ref records, null);
        }

        /// <summary>
        /// Returns all available wikis.
        /// </summary>
        public IList GetWikis(int from, int max, ref int total, string sortExp)
        {
            // The total is the full row count before paging, so callers can size a pager even
            // though only one page is returned.
            total = dataSet.WikisDataTable.Count;

            Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow[] result =
                (Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow[])
                this.dataSet.WikisDataTable.Select("", sortExp);

            List<Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow> col =
                new List<Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow>();
            // Paging applies only when a window is asked for; from=0 and max=0 return every row in
            // sort order. With 10 rows, from=8 and max=5 yields rows 8 and 9 because the loop also
            // stops at the row count.
            if (max > 0 || from > 0)
            {
                // A start offset with no page size means everything from that offset to the end.
                if (max == 0)
                {
                    max = dataSet.WikisDataTable.Count;
                }
                for (int i = from; i < from + max && i < dataSet.WikisDataTable.Count; i++)
                {
                    col.Add(result[i]);
                }
                return col;
            }

            for (int i = 0; i < dataSet.WikisDataTable.Count; i++)
            {
                col.Add(result[i]);
            }
            return col;
        }

        /// <summary>
        /// Gets a IWiki implementation by its identifier.
        /// </summary>
        public IWiki GetWiki(Guid id)
        {
            // Guid.Empty never matches a stored wiki, so it returns null without a lookup.
            if (id != Guid.Empty)
            {
                object[] keyValues = new object[1] { id };
                Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow row = (Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow)this.dataSet.WikisDataTable.Rows.Find(keyValues);
                if (row != null)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a IWiki implementation by its name.
        /// </summary>
        public IWiki GetWiki(string name)
        {
            // Single quotes are doubled so a name containing an apostrophe still forms a valid
            // filter expression. When names repeat, the first match is returned. A null name
            // throws here.
            DataRow[] rows = this.dataSet.WikisDataTable.Select(string.Format("Name = '{0}'", name.Replace("'","''")));
            if (rows != null && rows.Length > 0)
            {
                return (Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow)rows[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the available IWiki implementations count.
        /// </summary>
        public int SelectCount()
        {
            return this.dataSet.WikisDataTable.Count;
        }

        /// <summary>
        /// Deletes the specifed IWiki implementation from permanent storage.
        /// </summary>
        public void DeleteWiki(Guid id)
        {
			IWiki wiki = this.GetWiki(id);
			this.DeleteWiki(wiki);
        }

        /// <summary>
        /// Deletes the specifed IWiki implementation from permanent storage.
        /// </summary>
        public void DeleteWiki(IWiki wiki)
        {
            if (wiki == null)
            {
                throw new ArgumentNullException("wiki");
            }

            // Only rows of the typed table can be saved or deleted; any other IWiki implementation
            // is rejected.
            Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow wikiRow =
                wiki as Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow;

            if (wikiRow == null)
            {
                throw new NotSupportedException(string.Format(Res.NotSupportedType, wiki.GetType().Name));
            }

            // Find returns null for an id that is not in the table, so deleting a detached or
            // unknown wiki throws here. Delete marks the row and WriteXml writes the file straight
            // away.
            lock (this.dataSet)
            {
                this.dataSet.WikisDataTable.Rows.Find(new object[1] { wiki.ID }).Delete();
                this.dataSet.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Saves the specified IWiki implementation. 
        /// </summary>
        public void SaveWiki(IWiki wiki)
        {
            if (wiki == null)
            {
                throw new ArgumentNullException("wiki");
            }

            Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow wikiRow =
                wiki as Telerik.Wiki.Data.PersistanceXml.DsWikis.WikisDataTableRow;
            if (wikiRow == null)
            {
                throw new NotSupportedException(string.Format(Res.NotSupportedType, wiki.GetType().Name));
            }

            // Requests share this provider, so one at a time edits the table and writes the file.
            lock (this.dataSet)
            {
                // An existing id needs no copy because the row passed in is the stored row itself; its
                // edits are already in the table and only the write below is needed. A row from
                // CreateWiki belongs to this table but is detached until it is added here.
                if (!this.dataSet.WikisDataTable.Rows.Contains(new object[1] { wiki.ID }))
                {
                    this.dataSet.WikisDataTable.Rows.Add(wikiRow);
                }

                this.dataSet.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
            }
        }

        #endregion

        public override void Initialize(string name, NameValueCollection config)
        {
            if (string.IsNullOrEmpty(name))
                name = "DefaultWikiProvider";

            // Adding to config requires a writable collection.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Add("description", Resources.Messages.DefaultProviderDescription);
            }

            // The dataFile setting is a virtual path, so this needs a live request to map it.
            this.dataFile = HttpContext.Current.Request.MapPath(config["dataFile"]);
            this.dataSet = new Telerik.Wiki.Data.PersistanceXml.DsWikis();

            // An existing file is loaded, and if it held no tables it is rewritten with the
            // schema.
            if (File.Exists(this.dataFile))
            {
                this.dataSet.ReadXml(this.dataFile);
                if (this.dataSet.Tables.Count == 0)
                {
                    this.dataSet.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
                }
            }
            else
            {
                // A missing file is created with just the schema and then read back, so every
                // later write has a file to replace.
                this.dataSet.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
                this.dataSet.ReadXml(this.dataFile, XmlReadMode.ReadSchema);
            }

            base.Initialize(name, config);
        }

        public override ITemplate SelectContentDialogLayoutTemplate
        {
            get { return ControlUtils.GetTemplate(null, selectContentDialogTemplate, typeof(WikiManager), typeof(WikiManager), typeof(SelectContentDialog), this.Name); }
        }
    }
}
