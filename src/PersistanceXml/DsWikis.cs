/*
 * Holds wikis in memory as a typed DataSet with one table whose rows are themselves IWiki, so a
 * row can be handed out and saved back as the same object. The table adds its four columns and
 * sets the ID primary key in its constructor. GetRowType and NewRowFromBuilder make NewRow build
 * WikisDataTableRow objects, which is why the cast in NewWikisDataTableRow holds. The row
 * properties read and write columns by name and cast the stored value.
 */
using System;
using System.Data;

namespace Telerik.Wiki.Data.PersistanceXml
{
    /// <summary>
    /// Typed DataSet that keeps the wikis in one table, WikisDataTable, keyed by ID.
    /// </summary>
    public class DsWikis : DataSet
    {
        private readonly WikisDataTableDataTable wikisDataTable = new WikisDataTableDataTable();

        public DsWikis()
        {
            this.DataSetName = "DsWikis";
            this.Tables.Add(this.wikisDataTable);
        }

        public WikisDataTableDataTable WikisDataTable
        {
            get { return this.wikisDataTable; }
        }

        public class WikisDataTableDataTable : DataTable
        {
            public WikisDataTableDataTable() : base("WikisDataTable")
            {
                DataColumn id = this.Columns.Add("ID", typeof(Guid));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("Owner", typeof(string));
                this.Columns.Add("Created", typeof(DateTime));
                // Because ID is the primary key, Rows.Find can look rows up by ID, and adding a
                // second row with an existing ID throws ConstraintException.
                this.PrimaryKey = new DataColumn[] { id };
            }

            public int Count
            {
                // Counts the rows in the default view rather than Rows.Count. With the default
                // current-rows filter, rows marked Deleted but not yet accepted are left out.
                get { return this.DefaultView.Count; }
            }

            public WikisDataTableRow NewWikisDataTableRow()
            {
                return (WikisDataTableRow)this.NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(WikisDataTableRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new WikisDataTableRow(builder);
            }
        }

        public class WikisDataTableRow : DataRow, IWiki
        {
            internal WikisDataTableRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid ID
            {
                // An ID that was never set holds DBNull, and the cast then throws
                // InvalidCastException; the other three getters behave the same way.
                get { return (Guid)this["ID"]; }
                set { this["ID"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Owner
            {
                get { return (string)this["Owner"]; }
                set { this["Owner"] = value; }
            }

            public DateTime Created
            {
                get { return (DateTime)this["Created"]; }
                set { this["Created"] = value; }
            }
        }
    }
}
