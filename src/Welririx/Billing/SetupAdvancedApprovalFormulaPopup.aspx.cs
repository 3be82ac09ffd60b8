using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Welririx.Core;
using Welririx.UI.Web.Events;
using Welririx.Core.Data;
using Welririx.Core.Data.Typed;

using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    /// <summary>
    /// Code-behind page for the formula popup; the applet fills CalcGrid with the event handlers
    /// and reads the user's choices back from it.
    /// </summary>
    public class SetupAdvancedApprovalFormulaPopup : Welririx.UI.Web.Controls.Page
    {
        protected global::Welririx.UI.Web.Controls.Grid CalcGrid;

        protected global::Welririx.UI.Web.Controls.NavigationBar PageNavBar;

        protected global::Welririx.UI.Web.Controls.Button button1;

        protected global::Welririx.UI.Web.Controls.Button button2;

        protected global::Welririx.UI.Web.Controls.Button button3;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Lets the applet reach the grid without knowing the control's field name.
        /// </summary>
        public Welririx.UI.Web.Controls.Grid SelectionGrid
        {
            get { return this.CalcGrid; }
        }

        /// <summary>
        /// See <see cref="Control.OnInit"/> for method description.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The Load handler is wired before base.OnInit so it is in place before the page
            // raises Load.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
} // namespace Welririx.Billing
