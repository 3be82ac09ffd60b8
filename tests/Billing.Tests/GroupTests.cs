/*
 * Tests the approval group pages on the class's shared site. Selecting each kind of tree node
 * fills the details panel, whose controls are prefixed uccTypes_. Creating a group through the
 * modal returns to the setup page with the group selected, while a duplicate name keeps the modal
 * open. Emptying the formula box during an edit clears the stored formula.
 */
using Xunit;

namespace Billing.Tests
{
    public class GroupTests : IClassFixture<PurchasingSite>
    {
        private const string TREE = "trApprovalSetupTree";
        private readonly PurchasingSite site;

        public GroupTests(PurchasingSite site)
        {
            this.site = site;
        }

        [Fact]
        public void SelectingANodeShowsItsDetailsAndALevelReadOnly()
        {
            site.Open();
            site.Post("OnSelectNode", TREE, "", TREE + "=Group_0_2_Setup:0");
            Assert.Equal("Purchasing", site.Value("uccTypes_ebGroupName"));

            site.Post("OnSelectNode", TREE, "", TREE + "=Scheme_2_2_Setup:0|Group:0");
            Assert.Equal("Large", site.Value("uccTypes_ebSchemeName"));

            // A selected level is shown read-only: its boxes are disabled, there is no bypass box,
            // its role is listed and no delete link is rendered.
            site.Post("OnSelectNode", TREE, "", TREE + "=Level_3_3_Setup:0|Group:0|Scheme:2");
            Assert.Equal("Manager", site.Value("uccTypes_ebApprovalLevelName"));
            Assert.Contains("disabled", site.Control("uccTypes_ebApprovalLevelName"));
            Assert.Contains("disabled", site.Control("uccTypes_ddApprovalOptionSpecifier"));
            Assert.Null(site.Control("uccTypes_ebBypassAbove"));
            Assert.Contains(">Billing Supervisor</td>", site.Html);
            Assert.DoesNotContain("class=\"delete\"", site.Html);

            // The root node has no details, so the panel renders empty.
            site.Post("OnSelectNode", TREE, "", TREE + "=Setup_0_0_0");
            Assert.Contains("<div class=\"blank\">", site.Html);
        }

        [Fact]
        public void CreatingAGroupClosesTheModalAndSelectsTheNewGroup()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Create Approval Group", TREE + "=Setup_0_0_0");
            // The create menu opens the group modal on its own page, with an enabled name box.
            Assert.Contains("ManageApprovalGroup.aspx", site.Url);
            Assert.Contains("<b>Approval Group</b>", site.Html);
            Assert.DoesNotContain("disabled", site.Control("ebGroupName"));

            // The formula is sent blank, so the group is saved without one.
            site.Post("OnSaveRecord", "btnApprovalGroupTypeSave", "", "ebGroupName=Sales", "ebApprovalSchemeFormula=");

            // After saving, the browser is back on the setup page, with the new group's node
            // selected and its details shown.
            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            Assert.Contains("class=\"node multifolder selected\"", site.Html);
            Assert.Contains(">Sales</a>", site.Html);
            Assert.Equal("Sales", site.Value("uccTypes_ebGroupName"));
        }

        [Fact]
        public void ADuplicateGroupNameIsShownBesideTheNameAndTheModalStays()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Create Approval Group", TREE + "=Setup_0_0_0");
            // Purchasing is the name of the seeded group, so this save is a duplicate.
            site.Post("OnSaveRecord", "btnApprovalGroupTypeSave", "", "ebGroupName=Purchasing", "ebApprovalSchemeFormula=");

            Assert.Contains("ManageApprovalGroup.aspx", site.Url);
            Assert.Equal("An approval group with this name already exists.", site.Validation("ebGroupName"));
        }

        [Fact]
        public void EditingAGroupShowsItAndAnEmptiedFormulaBoxClearsTheFormula()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Open Approval Group", TREE + "=Group_0_2_Setup:0");
            // An existing group's name cannot be changed in the modal.
            Assert.Contains("disabled", site.Control("ebGroupName"));
            Assert.Equal("PickByAmount", site.Value("ebApprovalSchemeFormula"));

            // Only the formula box is posted, because a browser leaves out a disabled box.
            site.Post("OnSaveRecord", "btnApprovalGroupTypeSave", "", "ebApprovalSchemeFormula=");

            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            Assert.Equal("Purchasing", site.Value("uccTypes_ebGroupName"));
            Assert.Equal("", site.Value("uccTypes_ebApprovalSchemeFormula"));
        }
    }
}
