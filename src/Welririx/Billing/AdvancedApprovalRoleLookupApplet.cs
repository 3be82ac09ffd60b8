using System;

using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    /// <summary>
    /// Search applet listing the approval roles. It closes with the chosen role's name as its first
    /// value, or with no value when no role is chosen.
    /// </summary>
    public class AdvancedApprovalRoleLookupApplet : Welririx.Search.SearchApplet
    {
        private const string ROLE_GRID = "grdApprovalRoles";

        public override Result InitView()
        {
            this.DefaultTitle = "Approval Roles";
            return base.InitView(true, true, this.PagePath + "/AdvancedApprovalRoleLookup.ascx");
        }

        public override Result Select()
        {
            GridState gridState = this.GetControlValue(ROLE_GRID) as GridState;

            if (gridState == null || gridState.SelectedRows.Count == 0)
            {
                return base.CloseModalView();
            }

            return base.CloseModalView(gridState.SelectedRows[0].Cells["ApprovalRole.ApprovalRoleName"].Value);
        }
    }
}
