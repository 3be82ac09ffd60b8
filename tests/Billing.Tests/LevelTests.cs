/*
 * Tests the approval level modal on the class's shared site. The cases are: creating a level with
 * a role, the checks made on save, duplicate and in-use roles, and editing amounts and roles.
 * Levels created under LARGE show a bypass box, while those under SMALL do not. The role search
 * popup is reached through AddRole and returns to the modal.
 */
using System.Linq;
using Xunit;

namespace Billing.Tests
{
    public class LevelTests : IClassFixture<PurchasingSite>
    {
        private const string TREE = "trApprovalSetupTree";
        private const string LARGE = "Scheme_2_2_Setup:0|Group:0";
        private const string SMALL = "Scheme_2_3_Setup:0|Group:0";
        private readonly PurchasingSite site;

        public LevelTests(PurchasingSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The group node is expanded first, and then the given menu entry is used on the given
        /// node.
        /// </summary>
        private void OpenModal(string menu, string node)
        {
            site.Open();
            site.Post("OnExpandNode", TREE, "", TREE + "=Group_0_2_Setup:0");
            site.Post("OnContextMenuClick", TREE, menu, TREE + "=" + node);
        }

        /// <summary>Posts a rule from the level modal with the values a browser sends.</summary>
        private void Post(string rule, string source, string parameter, string name, string upTo, string bypass, string option = "NextLevel")
        {
            // The bypass box is sent even where the modal does not render it, so callers pass ""
            // for SMALL.
            site.Post(rule, source, parameter, "ebApprovalLevelName=" + name, "ebApproveUpTo=" + upTo, "ebBypassAbove=" + bypass,
                      "ddApprovalOptionSpecifier=" + option, "ddRejectionOptionSpecifier=PreviousLevel");
        }

        /// <summary>
        /// Opens the role search popup from the roles grid and selects the row that shows the role.
        /// Selecting closes the popup and adds the role to the modal's grid.
        /// </summary>
        private void AddRole(string role)
        {
            site.Post("ApprovalRolePopupSearch", "gridApprovalRoles");
            Assert.Contains("<b>Approval Roles</b>", site.Html);
            site.Post("Select", "btnSelect", "", "grdApprovalRoles=" + site.RowKey("grdApprovalRoles", role));
        }

        [Fact]
        public void CreatingALevelWithARoleShowsItUnderItsSchemeSelected()
        {
            OpenModal("Create Approval Level", LARGE);
            Assert.Contains("<b>Approval Level</b>", site.Html);
            Assert.NotNull(site.Control("ebBypassAbove"));
            // Posts the option change with the typed values before the role popup opens.
            Post("OnSelectApprovalLevelApprovalOption", "ddApprovalOptionSpecifier", "", "Director", "900", "0");
            AddRole("Finance Director");
            Assert.Contains("<td>Finance Director</td>", site.Html);

            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Director", "900", "0");

            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            // The new level is listed after Large, the scheme it was created under.
            Assert.Equal(new[] { "Approval Setup", "Purchasing", "Small", "Large", "Director" }, site.Nodes());
            Assert.Contains("class=\"node page selected\"", site.Html);
            Assert.Equal("Director", site.Value("uccTypes_ebApprovalLevelName"));
            Assert.Contains("<td>Finance Director</td>", site.Html);
        }

        [Fact]
        public void SavingALevelChecksBypassAmountNameAndFormula()
        {
            OpenModal("Create Approval Level", LARGE);
            // A bypass amount of 500 is below the approve-up-to amount of 900, so the bypass box
            // is flagged.
            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Lead", "900", "500");
            Assert.Equal("The bypass amount must not be below the approve-up-to amount.", site.Validation("ebBypassAbove"));

            OpenModal("Create Approval Level", SMALL);
            Assert.Null(site.Control("ebBypassAbove"));
            // Another level of the Small scheme already approves up to 100, so the amount box is
            // flagged.
            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Lead", "100", "");
            Assert.Equal("Another level of this scheme already approves up to this amount.", site.Validation("ebApproveUpTo"));

            // Clerk already exists in the Small scheme, so the name box is flagged.
            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Clerk", "200", "");
            Assert.Equal("A level with this name already exists in this scheme.", site.Validation("ebApprovalLevelName"));

            // Choosing the Formula option renders the formula box.
            Post("OnSelectApprovalLevelApprovalOption", "ddApprovalOptionSpecifier", "", "Lead", "200", "", "Formula");
            Assert.NotNull(site.Control("uccApprovalOption_ebApprovalOptionFormula"));
            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Lead", "200", "", "Formula");
            // A missing formula name is reported as a message with a dismiss button rather than as
            // a box validation, and the modal stays open.
            Assert.Contains("The option is Formula but no formula name is given. The level was not saved. <button type=\"button\" onclick=\"this.parentNode.style.display='none'\">Yes</button>", site.Html);
            Assert.Contains("ManageApprovalLevel.aspx", site.Url);
        }

        [Fact]
        public void ARoleIsListedOnceAndOnlyARoleThatALevelUsesMayBeDeleted()
        {
            OpenModal("Open Approval Level", "Level_3_2_Setup:0|Group:0|Scheme:2");
            AddRole("Billing Clerk");
            // The second add is refused with a message.
            AddRole("Billing Clerk");
            Assert.Contains("This role is already listed.", site.Html);
            // Splitting the page on the role's cell gives one piece more than the number of
            // occurrences. Skip(1) leaves one piece per occurrence, so Single proves that exactly
            // one cell exists. For example, 1 occurrence gives 2 pieces, and 1 remains after the
            // skip.
            Assert.Single(site.Html.Split(new[] { "<td>Billing Clerk</td>" }, System.StringSplitOptions.None).Skip(1));

            // The role's row key is sent as the parameter. The delete is refused, and the row
            // stays in the grid.
            Post("DeleteApprovalRole", "gridApprovalRoles", site.RowKey("gridApprovalRoles", "Billing Clerk"), "Clerk", "100", "");

            Assert.Contains("This role cannot be deleted.", site.Html);
            Assert.Contains("<td>Billing Clerk</td>", site.Html);
        }

        [Fact]
        public void EditingALevelAddsNewRolesAndDeletesMarkedOnes()
        {
            OpenModal("Open Approval Level", "Level_3_3_Setup:0|Group:0|Scheme:2");
            Assert.Contains("disabled", site.Control("ebApprovalLevelName"));
            Assert.Equal("5000", site.Value("ebApproveUpTo"));
            Assert.Contains("<td>Billing Supervisor</td>", site.Html);

            // The row is removed from the grid at once.
            Post("DeleteApprovalRole", "gridApprovalRoles", site.RowKey("gridApprovalRoles", "Billing Supervisor"), "Manager", "5000", "");
            Assert.DoesNotContain("<td>Billing Supervisor</td>", site.Html);
            AddRole("Credit Manager");
            // Saving applies both the role changes and the new amount. Reselecting the node shows
            // what was stored.
            Post("OnSaveRecord", "btnApprovalLevelSave", "", "Manager", "6000", "");

            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            site.Post("OnSelectNode", TREE, "", TREE + "=Level_3_3_Setup:0|Group:0|Scheme:2");
            Assert.Equal("6000", site.Value("uccTypes_ebApproveUpTo"));
            Assert.Contains("<td>Credit Manager</td>", site.Html);
            Assert.DoesNotContain("<td>Billing Supervisor</td>", site.Html);
        }
    }
}
