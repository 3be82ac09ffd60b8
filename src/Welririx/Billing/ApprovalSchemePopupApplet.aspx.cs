/*
 * Search applet that lists approval schemes, filtered by group name and scheme name. A caller
 * passes both filters and a title to InitView, which keeps them in applet state. InitialLoad
 * copies them into the search edit boxes. PerformSearch builds Like conditions from the boxes and
 * falls back to the stored values. LoadGridData keeps only rows whose scheme loads by key. The
 * applet can also open another copy of itself as a child and write the scheme picked there back
 * into its own scheme box.
 */
using System;

using Welririx.Core;
using Welririx.UI.Web.Events;

using Welririx.UI.Web.Controls;
using System.Data;
using Welririx.Core.Data;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    public class ApprovalSchemePopupApplet : Welririx.Search.SearchApplet
    {
        private const string STATEKEY_APPROVALGROUP = "ApprovalGroup";
        private const string STATEKEY_APPROVALSCHEME = "ApprovalScheme";
        private const string CONTROL_APPROVALGROUPNAME = "ebApprovalGroupName";
        private const string CONTROL_SCHEMENAME = "ebSchemeName";

        protected override Result SetDefaultValues()
        {
            var result = Result.Success;
            result += base.SetDefaultValues ();

            return result;
        }

        public override Result InitView()
        {
            Result result = Result.Success;

            result = base.InitView(true, true, this.PagePath + "/ApprovalSchemePopupApplet.ascx");

            return result;
        }

        /// <summary>
        /// The values must be saved before InitView runs, because InitialLoad and PerformSearch
        /// read these keys later; CleanUpStateSettings removes them again.
        /// </summary>
        public Result InitView(string approvalGroup, string approvalScheme, string title)
        {
            Result result = Result.Success;

            this.DefaultTitle = title;
            this.SaveStateValue(STATEKEY_APPROVALGROUP, approvalGroup);
            this.SaveStateValue(STATEKEY_APPROVALSCHEME, approvalScheme);
            result = this.InitView();

            return result;
        }  

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            string approvalGroup = this.GetStateValue(STATEKEY_APPROVALGROUP) as string;
            // The boxes are addressed by their SearchEdit_-prefixed IDs. Each assignment
            // overwrites result, so only the outcome of base.InitialLoad is returned.
            result = base.SetControlValue("SearchEdit_ebApprovalGroupName", approvalGroup);

            string approvalScheme = this.GetStateValue(STATEKEY_APPROVALSCHEME) as string;
            result = base.SetControlValue("SearchEdit_ebSchemeName", approvalScheme);

            result = base.InitialLoad();

            return result;
        }

        /// <summary>
        /// A value read from an edit box found by its decorated name replaces the stored value. A
        /// null or empty value adds no condition. For example, an empty group box and a scheme box
        /// holding "Std" give one Like condition on ApprovalScheme.SchemeName. If anything throws,
        /// the error box opens and the method returns whatever result held before the throw, which
        /// is Success when base.PerformSearch never returned.
        /// </summary>
        protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
        {
            Result result = Result.Success;
            try
            {
                string approvalGroup = this.GetStateValue(STATEKEY_APPROVALGROUP) as string;
                string approvalScheme = this.GetStateValue(STATEKEY_APPROVALSCHEME) as string;

                string strApprovalGroupControl = base.GetDecoratedName(CONTROL_APPROVALGROUPNAME);
                if (strApprovalGroupControl != null)
                    approvalGroup = base.GetControlValue(strApprovalGroupControl) as string;

                string strSchemeNameControl = base.GetDecoratedName(CONTROL_SCHEMENAME);
                if (strSchemeNameControl != null)
                    approvalScheme = base.GetControlValue(strSchemeNameControl) as string;

                // A new collection replaces the wheres argument, so conditions passed in by the
                // caller are not used.
                wheres = new DBOperativeCollection();

                if (approvalGroup != null && approvalGroup.Length > 0)
                    wheres.Add(new IDOperativeByCommonID("Billing", "ApprovalScheme.ApprovalGroup.ApprovalGroupName", ComparisonOperator.Like, approvalGroup));
                if (approvalScheme != null && approvalScheme.Length > 0)
                    wheres.Add(new IDOperativeByCommonID("Billing", "ApprovalScheme.SchemeName", ComparisonOperator.Like, approvalScheme));

                result = base.PerformSearch(wheres, substitute);
            }
            catch (Exception ex)
            {
                base.OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Builds an empty table with the same columns, then checks each row by loading its scheme
        /// through one reused component. Rows whose scheme reports no data are left out. The first
        /// load that is not a success ends the loop; the rows kept so far are still added to the
        /// grid, and the failure stays in result.
        /// </summary>
        protected override Result LoadGridData(Welririx.Core.Data.Paging.DataTablePager table, GridState gridState)
        {
            Result result = Result.Success;

            System.Data.DataTable dt = new System.Data.DataTable();
            foreach (System.Data.DataColumn column in table.Columns)
            {
                System.Data.DataColumn copyColumn = new System.Data.DataColumn(column.ColumnName, column.DataType, column.Expression, column.ColumnMapping);
                copyColumn.Caption = column.Caption;
                dt.Columns.Add(copyColumn);
            }
            
            IApprovalScheme scheme = base.NewComponent<IApprovalScheme>();
            foreach (DataRow dr in table.Rows)
            {
                scheme.ApprovalSchemeKey = Convert.ToInt32(dr["APPROVALSCHEMEKEY"]);
                result = scheme.LoadByKey();

                if (!result.IsSuccess)
                    break;

                if (!result.IsNoDataFound)
                {
                    DataRow copyRow = dt.NewRow();
                    copyRow.ItemArray = dr.ItemArray;
                    dt.Rows.Add(copyRow);
                }
            }
            
            result += gridState.AddData(dt);

            return result;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(STATEKEY_APPROVALGROUP);
            ClearStateValue(STATEKEY_APPROVALSCHEME);
        }

        /// <summary>
        /// Opens this same applet as a child. The argument array lines up with
        /// InitView(approvalGroup, approvalScheme, title), so the child's group filter starts empty
        /// and its scheme filter starts with the current box text. SchemePopupClosed receives the
        /// outcome.
        /// </summary>
        public Result OpenApprovalSchemePopup()
        {
            string strScheme = this.GetControlValueContaining(CONTROL_SCHEMENAME).ToString();

            return base.CallChildApplet("Welririx.Billing.ApprovalSchemePopupApplet",
                new EventDelegate(SchemePopupClosed),
                new object[] { NullDefault.StringDefault, strScheme, LoadLocalString("ApprovalScheme") });
        }

        public Result SchemePopupClosed(params object[] info)
        {
            Result result = Result.Success;
            // A bool first argument is passed over. Any other first argument is cast to the
            // child's GridState, and the scheme name of its first selected row is copied into this
            // applet's scheme box. Only that write is inside the try.
            if (info != null && info.Length > 0 && !(info[0] is bool))
            {
                string selectedScheme = ((GridState)info[0]).SelectedRows[0].Cells["ApprovalScheme.SchemeName"].Value.ToString();
                try
                {
                    string schemeName = base.GetDecoratedName(CONTROL_SCHEMENAME);
                    result += this.SetControlValue(schemeName, selectedScheme);
                }
                catch (Exception ex)
                {
                    base.OpenErrorBox(ex);
                }
            }
            return result;
        }
    }
}
