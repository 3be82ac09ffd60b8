/*
 * Tests the approval setup tree screen against a seeded purchasing site. PurchasingSite adds one
 * group, two schemes and two levels. TreeTests opens the screen, posts node expansions, and checks
 * the node order and context menu links in the returned HTML.
 */
using System.Data;
using Xunit;

namespace Billing.Tests
{
    public class PurchasingSite : Site
    {
        /// <summary>A group and a scheme with a formula; two schemes, the first by priority with two levels.</summary>
        protected override void Seed(DataSet data)
        {
            data.Tables["EventHandler"].Rows.Add(2, 2, "PickByAmount");
            data.Tables["ApprovalGroup"].Rows.Add(2, "Purchasing", 2);
            data.Tables["EventHandler"].Rows.Add(3, 3, "FirstLevel");
            data.Tables["ApprovalScheme"].Rows.Add(2, "Large", 2, "Bypass", 2, 3, 1, 1, 1, 1);
            data.Tables["ApprovalScheme"].Rows.Add(3, "Small", 1, "FullySequential", 2, 1, 1, 1, 1, 1);
            data.Tables["ApprovalLevel"].Rows.Add(2, "Clerk", 3, 100m, 0m, "NextLevel", "PreviousLevel", 1, 1, 1, 1);
            data.Tables["ApprovalLevel"].Rows.Add(3, "Manager", 3, 5000m, 0m, "NextLevel", "PreviousLevel", 1, 1, 1, 1);
            data.Tables["ApprovalLevelRole"].Rows.Add(2, 3, 3);
        }
    }

    /// <summary>
    /// xUnit builds one PurchasingSite and shares it across every test in this class, so each test
    /// calls Open before posting anything.
    /// </summary>
    public class TreeTests : IClassFixture<PurchasingSite>
    {
        private const string TREE = "trApprovalSetupTree";
        private readonly PurchasingSite site;

        public TreeTests(PurchasingSite site)
        {
            this.site = site;
        }

        [Fact]
        public void OpeningTheScreenListsTheGroupsAtOnce()
        {
            string html = site.Open();

            Assert.Contains("<h1>Approval Setup</h1>", html);
            // After opening, only the group is listed; its schemes appear only once the group node
            // is expanded.
            Assert.Equal(new[] { "Approval Setup", "Purchasing" }, site.Nodes());
            Assert.Contains(">Create Approval Group</a>", html);
        }

        [Fact]
        public void ExpandingAGroupThenASchemeListsSchemesByPriorityAndLevelsByAmount()
        {
            site.Open();
            string html = site.Post("OnExpandNode", TREE, "", TREE + "=Group_0_2_Setup:0");

            // Small is listed before Large, matching the seed's scheme priority. Large has no
            // level rows, and the check below asserts it gets no expander.
            Assert.Equal(new[] { "Approval Setup", "Purchasing", "Small", "Large" }, site.Nodes());
            Assert.Contains(">Open Approval Group</a> <a href=\"#\" class=\"menu\" onclick=\"return wx(&#39;OnContextMenuClick&#39;,&#39;trApprovalSetupTree&#39;,&#39;Create Approval Scheme&#39;", html);
            Assert.DoesNotContain("expander\" onclick=\"return wx(&#39;OnExpandNode&#39;,&#39;trApprovalSetupTree&#39;,&#39;&#39;,&#39;Scheme_2_2_", html);

            // This posts a Small scheme node key, and the group part still travels with it; the
            // Purchasing node and both scheme names still appear afterwards.
            site.Post("OnExpandNode", TREE, "", TREE + "=Scheme_2_3_Setup:0|Group:0");

            // Manager (5000) is listed ahead of Clerk (100), so levels are ordered by descending
            // amount.
            Assert.Equal(new[] { "Approval Setup", "Purchasing", "Small", "Manager", "Clerk", "Large" }, site.Nodes());
            Assert.Contains(">Open Approval Level</a>", site.Html);
        }
    }
}
