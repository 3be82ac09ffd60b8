/*
 * Tests the scheme search popup, which is opened by moniker with a group filter, a scheme filter
 * and a title as args. The tests check the prefilled filters, the first search, a search with
 * blank filters that lists every scheme, and the scheme box that reopens the popup and returns the
 * chosen name.
 */
using System.Linq;
using Xunit;

namespace Billing.Tests
{
    public class SchemeSearchTests : IClassFixture<PurchasingSite>
    {
        private const string GROUP = "SearchEdit_ebApprovalGroupName";
        private const string SCHEME = "SearchEdit_ebSchemeName";
        private readonly PurchasingSite site;

        public SchemeSearchTests(PurchasingSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Returns the scheme cells of the result rows whose group cell is Purchasing, in page
        /// order. \w+ matches only one-word names.
        /// </summary>
        private string[] Schemes()
        {
            return System.Text.RegularExpressions.Regex.Matches(site.Html, "<td>Purchasing</td><td>(\\w+)</td>")
                .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void TheSearchStartsFromTheGivenFiltersAndBlankFiltersListAllSchemes()
        {
            site.Open("/?applet=Welririx.Billing.ApprovalSchemePopupApplet&arg=purch&arg=Sm&arg=Find+a+scheme");

            Assert.Contains("<b>Find a scheme</b>", site.Html);
            Assert.Equal("purch", site.Value(GROUP));
            Assert.Equal("Sm", site.Value(SCHEME));
            Assert.Equal(new[] { "Small" }, Schemes());

            // Posting both filters blank lists every scheme.
            site.Post("Search", "btnSearch", "", GROUP + "=", SCHEME + "=");

            Assert.Equal(new[] { "Large", "Small" }, Schemes());
        }

        [Fact]
        public void TheSchemeBoxOpensTheSamePopupAndTakesTheChosenSchemeName()
        {
            site.Open("/?applet=Welririx.Billing.ApprovalSchemePopupApplet&arg=&arg=&arg=Schemes");
            site.Post("OpenApprovalSchemePopup", SCHEME, "", GROUP + "=", SCHEME + "=La");

            Assert.Contains("<b>Approval Scheme</b>", site.Html);
            Assert.Equal("La", site.Value(SCHEME));
            Assert.Equal(new[] { "Large" }, Schemes());

            // The row key is posted directly as the grid's value. Selecting returns to the first
            // popup with the chosen name in the box.
            site.Post("Select", "btnSelect", "", GROUP + "=", SCHEME + "=La", "gdApprovalSchemeLookup=2");

            Assert.Contains("<b>Schemes</b>", site.Html);
            Assert.Equal("Large", site.Value(SCHEME));
        }
    }
}
