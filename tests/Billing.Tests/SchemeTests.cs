/*
 * Tests the approval scheme modal on the class's shared site. The cases are: creating a scheme
 * with its preset priority, refusing a used priority or name within the group, and editing a
 * scheme so that it keeps its own priority while emptied formula boxes are cleared.
 */
using Xunit;

namespace Billing.Tests
{
    public class SchemeTests : IClassFixture<PurchasingSite>
    {
        private const string TREE = "trApprovalSetupTree";
        private readonly PurchasingSite site;

        public SchemeTests(PurchasingSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts every box of the scheme modal, with the Bypass style and all formulas blank.
        /// </summary>
        private void Save(string name, string order)
        {
            site.Post("OnSaveRecord", "btnApprovalSchemeSave", "", "ebSchemeName=" + name, "ebOrder=" + order, "ddApprovalStyle=Bypass",
                      "ebInitialApprovalLevelFormula=", "ebEarlyRejectionFormula=", "ebEarlyFinalApprovalFormula=",
                      "ebPostFinalApprovalFormula=", "ebPostRejectionFormula=");
        }

        [Fact]
        public void CreatingASchemePresetsTheNextPriorityAndShowsItUnderItsGroup()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Create Approval Scheme", TREE + "=Group_0_2_Setup:0");
            Assert.Contains("<b>Approval Scheme</b>", site.Html);
            // The priority box is preset to the next free value.
            Assert.Equal("3", site.Value("ebOrder"));

            Save("Urgent", "3");

            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            // The new scheme is listed after the group's existing schemes.
            Assert.Equal(new[] { "Approval Setup", "Purchasing", "Small", "Large", "Urgent" }, site.Nodes());
            Assert.Contains("class=\"node folder selected\"", site.Html);
            Assert.Equal("Urgent", site.Value("uccTypes_ebSchemeName"));
        }

        [Fact]
        public void ASchemeNeedsAPriorityAndANameNotYetUsedInItsGroup()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Create Approval Scheme", TREE + "=Group_0_2_Setup:0");
            // Priority 1 is already taken in this group, so the priority box is flagged.
            Save("Other", "1");
            Assert.Equal("Another scheme of this group already has this priority.", site.Validation("ebOrder"));

            // Small is already a scheme of this group. The name box is flagged, and the modal
            // stays open.
            Save("Small", "9");
            Assert.Contains("ManageApprovalScheme.aspx", site.Url);
            Assert.Equal("A scheme with this name already exists in this group.", site.Validation("ebSchemeName"));
        }

        [Fact]
        public void EditingASchemeKeepsItsOwnPriorityAndClearsEmptiedFormulas()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Open Approval Scheme", TREE + "=Scheme_2_2_Setup:0|Group:0");
            Assert.Contains("disabled", site.Control("ebSchemeName"));
            Assert.Equal("FirstLevel", site.Value("ebInitialApprovalLevelFormula"));

            // Posting the scheme's own priority (2) is accepted on edit. The emptied formula box
            // clears the stored formula.
            site.Post("OnSaveRecord", "btnApprovalSchemeSave", "", "ebOrder=2", "ddApprovalStyle=FullySequential", "ebInitialApprovalLevelFormula=");

            Assert.Contains("SetupAdvancedApproval.aspx", site.Url);
            // Reads the selected option from the details panel's style dropdown.
            Assert.Equal("FullySequential", System.Text.RegularExpressions.Regex.Match(site.Control("uccTypes_ddApprovalStyle"), "<option selected>(\\w+)").Groups[1].Value);
            Assert.Equal("", site.Value("uccTypes_ebInitialApprovalLevelFormula"));
        }
    }
}
