// Stand-in for the maker's platform: search applets, shown as a modal view with a layout of search
// fields and a result grid, and Search, Clear and Select buttons.
using System.Data;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Data.Typed;
using Welririx.UI.Web.Controls;
using Page = Welririx.UI.Web.Controls.Page;

namespace Welririx.Search
{
    public abstract class SearchApplet : ChildVisualApplet
    {
        private const string LAYOUT = "Welririx.Search.Layout";

        protected Result InitView(bool showSearch, bool showGrid, string layoutPath)
        {
            SaveStateValue(LAYOUT, layoutPath);
            return OpenModalWindow("~/View.axd", 700, 400, DefaultTitle ?? "Search");
        }

        internal override void BuildView(Page page, Control form)
        {
            form.Controls.Add(page.LoadControl((string)GetStateValue(LAYOUT)));
            form.Controls.Add(new Button { ID = "btnSearch", Text = "Search", Rule = "Search" });
            form.Controls.Add(new Button { ID = "btnClear", Text = "Clear", Rule = "ClearForm" });
            form.Controls.Add(new Button { ID = "btnSelect", Text = "Select", Rule = "Select" });
        }

        /// <summary>The view opens with the results of a first search.</summary>
        protected internal override Result InitialLoad()
        {
            return PerformSearch(null, false);
        }

        private Grid ResultGrid
        {
            get { return Page.Named().Select(c => c.Value).OfType<Grid>().First(); }
        }

        public virtual Result ClearForm()
        {
            foreach (string field in Page.Named().Select(c => c.Key).Where(name => name.StartsWith("SearchEdit_")).ToList())
                SetControlValue(field, NullDefault.StringDefault);
            return Result.Success;
        }

        public Result Search()
        {
            return PerformSearch(null, false);
        }

        /// <summary>Closes the popup with the result grid's state, or with false when no row is chosen.</summary>
        public virtual Result Select()
        {
            GridState state = (GridState)GetControlValue(ResultGrid.Name);
            return state.SelectedRows.Count == 0 ? CloseModalView(false) : CloseModalView(state);
        }

        /// <summary>
        /// Lists the rows of the table that the conditions (else the grid's columns) name, with its
        /// key column and a column per grid column, named by its common id.
        /// </summary>
        protected internal virtual Result PerformSearch(DBOperativeCollection wheres, bool substitute)
        {
            Grid grid = ResultGrid;
            GridModel model = grid.Model;
            wheres = wheres ?? new DBOperativeCollection();
            string table = wheres.Count > 0 ? wheres[0].TableName : model.Columns[0][0].Split('.')[0];
            DataTablePager pager = new DataTablePager();
            lock (Store.Sync)
            {
                model.KeyColumn = Store.Table(table).Columns[0].ColumnName;
                pager.Columns.Add(model.KeyColumn, typeof(int));
                foreach (string[] column in model.Columns)
                    pager.Columns.Add(column[0]);
                foreach (DataRow row in wheres.Select(table))
                    pager.Rows.Add(new object[] { Store.Key(row) }.Concat(model.Columns.Select(c => Store.Resolve(row, c[0].Split('.'), 1))).ToArray());
            }
            return LoadGridData(pager, (GridState)GetControlValue(grid.Name));
        }

        protected internal virtual Result LoadGridData(DataTablePager table, GridState gridState)
        {
            return gridState.AddData(table);
        }
    }
}
