/*
 * Drives the approval setup pages through the site fixture to test formula and level-value boxes.
 * The tests cover picking a specific level from a popup, and listing, adding, renaming, deleting
 * and choosing formulas in the formula popup. They also open that popup directly by moniker and
 * check which typed formula names are accepted. xUnit gives the class one PurchasingSite, and all
 * of its tests use it. Each test begins with site.Open, and each later Post goes to the URL the
 * previous response left, so the order of posts inside a test matters.
 */
using System.Linq;
using Xunit;

namespace Billing.Tests
{
    public class FormulaTests : IClassFixture<PurchasingSite>
    {
        /// <summary>
        /// Name of the setup tree. It is posted as the rule's source, and it is also the field that
        /// carries the clicked node's value.
        /// </summary>
        private const string TREE = "trApprovalSetupTree";
        /// <summary>
        /// Node value of the scheme that the level modal is created under.
        /// </summary>
        private const string SMALL = "Scheme_2_3_Setup:0|Group:0";
        /// <summary>
        /// The same text is expected for an unknown formula name and for a box that must not be
        /// blank.
        /// </summary>
        private const string INVALID = "There is no formula of that name for this event.";
        private readonly PurchasingSite site;

        public FormulaTests(PurchasingSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The group node is expanded before its scheme's context menu is used. The option is then
        /// posted so that the modal renders the boxes that belong to that option.
        /// </summary>
        private void OpenLevelModal(string option)
        {
            site.Open();
            site.Post("OnExpandNode", TREE, "", TREE + "=Group_0_2_Setup:0");
            site.Post("OnContextMenuClick", TREE, "Create Approval Level", TREE + "=" + SMALL);
            LevelPost("OnSelectApprovalLevelApprovalOption", "ddApprovalOptionSpecifier", option);
        }

        /// <summary>
        /// Every post from the level modal resends the name, amount and both dropdowns, as a
        /// browser sends them all. The option is passed through so the chosen approval option stays
        /// selected across posts. Extra fields are appended after these.
        /// </summary>
        private void LevelPost(string rule, string source, string option, params string[] fields)
        {
            site.Post(rule, source, "", new[] { "ebApprovalLevelName=Lead", "ebApproveUpTo=200", "ddApprovalOptionSpecifier=" + option,
                                                "ddRejectionOptionSpecifier=PreviousLevel" }.Concat(fields).ToArray());
        }

        [Fact]
        public void PickingASpecificLevelStoresItOnTheLevel()
        {
            OpenLevelModal("SpecificLevel");
            const string NAME = "uccApprovalOption_ebApprovalOptionValueName";
            // Posting the popup rule with an empty name box opens the level popup, which lists the
            // scheme's levels.
            LevelPost("OnApprovalLevelPopupClick", NAME, "SpecificLevel", NAME + "=");
            Assert.Contains("<td>Clerk</td>", site.Html);
            // The chosen row is found by the text "3" in its first cell, and its key is posted as
            // the grid's value. Selecting it fills both the name box (Manager) and the value box
            // (3).
            site.Post("Select", "btnSelect", "", "grdApprovalLevel=" + site.RowKey("grdApprovalLevel", "3"));

            Assert.Equal("Manager", site.Value(NAME));
            Assert.Equal("3", site.Value("uccApprovalOption_ebApprovalOptionValue"));

            // A typed name that matches no level is flagged beside the box.
            LevelPost("OnValueModeTextChange", NAME, "SpecificLevel", NAME + "=Nobody");
            Assert.Equal("There is no level of that name in this scheme.", site.Validation(NAME));

            LevelPost("OnValueModeTextChange", NAME, "SpecificLevel", NAME + "=Clerk");
            // A valid name lets the save go through. The modal then closes, the new level's node
            // is selected, and the details panel, whose controls are prefixed uccTypes_, shows the
            // value.
            LevelPost("OnSaveRecord", "btnApprovalLevelSave", "SpecificLevel", NAME + "=Clerk");
            Assert.Contains("class=\"node page selected\"", site.Html);
            Assert.Equal("Clerk", site.Value("uccTypes_" + NAME));
        }

        [Fact]
        public void FormulasAreListedAddedRenamedDeletedAndPicked()
        {
            site.Open();
            // The group's formula box opens the formula popup, which lists that box's current
            // formula.
            site.Post("OnContextMenuClick", TREE, "Open Approval Group", TREE + "=Group_0_2_Setup:0");
            site.Post("OnFormulaPopup", "ebApprovalSchemeFormula", "", "ebApprovalSchemeFormula=PickByAmount");
            Assert.Contains("<b>Formula Popup</b>", site.Html);
            Assert.Contains("<td>PickByAmount</td>", site.Html);

            site.Post("OnAddFormula", "CalcGrid");
            // Saving the new formula brings back the popup list with the added name.
            site.Post("Save", "btnSave", "", "ebHandlerName=PickByRegion");
            Assert.Contains("<td>PickByRegion</td>", site.Html);

            // The row key is sent as the rule's parameter, so the edit opens with that formula's
            // name in the box.
            site.Post("OnEditFormula", "CalcGrid", site.RowKey("CalcGrid", "PickByRegion"));
            Assert.Equal("PickByRegion", site.Value("ebHandlerName"));
            site.Post("Save", "btnSave", "", "ebHandlerName=PickByCountry");
            Assert.Contains("<td>PickByCountry</td>", site.Html);
            Assert.DoesNotContain("<td>PickByRegion</td>", site.Html);

            // The grid is refreshed before the check, so the assertion runs against the list that
            // is current after the delete.
            site.Post("OnDeleteFormula", "CalcGrid", site.RowKey("CalcGrid", "PickByAmount"));
            site.Post("OnRefreshGrid", "button3");
            Assert.DoesNotContain("<td>PickByAmount</td>", site.Html);

            // Choosing a row and pressing button1 returns its name to the box that opened the
            // popup.
            site.Post("OnNavSelect", "button1", "", "CalcGrid=" + site.RowKey("CalcGrid", "PickByCountry"));
            Assert.Equal("PickByCountry", site.Value("ebApprovalSchemeFormula"));
            site.Post("OnSaveRecord", "btnApprovalGroupTypeSave", "", "ebApprovalSchemeFormula=PickByCountry");
            Assert.Equal("PickByCountry", site.Value("uccTypes_ebApprovalSchemeFormula"));
        }

        /// <summary>
        /// The args are the owner type's moniker and the event name, so the popup lists only that
        /// event's formulas.
        /// </summary>
        [Fact]
        public void ThePopupOpenedByMonikerWithOwnerAndEventListsTheEventsFormulas()
        {
            site.Open("/?applet=Welririx.Billing.SetupAdvancedApprovalFormulaPopupApplet&arg=Welririx.Billing.ApprovalScheme&arg=InitialLevelFormula");
            Assert.Contains("<td>FirstLevel</td>", site.Html);
            Assert.DoesNotContain("Exception", site.Html);
        }

        [Fact]
        public void ATypedFormulaMustBeAHandlerOfTheEventAndOnlySomeBoxesMayBeBlank()
        {
            site.Open();
            site.Post("OnContextMenuClick", TREE, "Open Approval Scheme", TREE + "=Scheme_2_2_Setup:0|Group:0");
            // FirstLevel is not a formula of the early-rejection event, so it is refused.
            site.Post("OnFormulaModeTextChangeAllowBlanks", "ebEarlyRejectionFormula", "", "ebEarlyRejectionFormula=FirstLevel");
            Assert.Equal(INVALID, site.Validation("ebEarlyRejectionFormula"));
            // The AllowBlanks rule accepts an empty box and clears the message.
            site.Post("OnFormulaModeTextChangeAllowBlanks", "ebEarlyRejectionFormula", "", "ebEarlyRejectionFormula=");
            Assert.Equal("", site.Validation("ebEarlyRejectionFormula"));
            site.Post("OnFormulaPopup", "ebEarlyRejectionFormula");
            // Pressing button1 with no row chosen shows a message instead of filling the box.
            site.Post("OnNavSelect", "button1");
            Assert.Contains("No formula was chosen.", site.Html);
            site.Post("OnFormulaModeTextChangeAllowBlanks", "ebInitialApprovalLevelFormula", "", "ebInitialApprovalLevelFormula=");
            site.Post("OnFormulaModeTextChangeAllowBlanks", "ebInitialApprovalLevelFormula", "", "ebInitialApprovalLevelFormula=FirstLevel");
            // The save resends the scheme's own priority (2) along with the accepted formula.
            site.Post("OnSaveRecord", "btnApprovalSchemeSave", "", "ebOrder=2", "ddApprovalStyle=Bypass", "ebInitialApprovalLevelFormula=FirstLevel");
            Assert.Equal("FirstLevel", site.Value("uccTypes_ebInitialApprovalLevelFormula"));

            OpenLevelModal("Formula");
            const string BOX = "uccApprovalOption_ebApprovalOptionFormula";
            // The NoBlanks rule refuses an empty box with the same message it gives an unknown
            // name.
            LevelPost("OnFormulaModeTextChangeNoBlanks", BOX, "Formula", BOX + "=");
            Assert.Equal(INVALID, site.Validation(BOX));
        }
    }
}
