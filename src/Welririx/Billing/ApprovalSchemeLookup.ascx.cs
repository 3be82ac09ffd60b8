/*
 * Code-behind for a search lookup user control. ASP.NET fills the protected fields from the markup
 * controls with the same IDs: a grid with four columns, edit boxes for group name, scheme key,
 * name and description, and a search layout. Its only behaviour is wiring two empty handlers
 * during init.
 */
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
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class ApprovalSchemeLookup : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.Grid gdApprovalSchemeLookup;
        protected Welririx.UI.Web.Controls.EditBox ebApprovalGroupName;
        protected Welririx.UI.Web.Controls.EditBox ebSchemeKey;
        protected Welririx.UI.Web.Controls.EditBox ebSchemeName;
        protected Welririx.UI.Web.Controls.EditBox ebSchemeDescription;
        protected Welririx.UI.Web.Controls.GridColumn gcSchemeName;
        protected Welririx.UI.Web.Controls.GridColumn gcSchemeDescription;
        protected Welririx.UI.Web.Controls.GridColumn gcGroupName;
        protected Welririx.UI.Web.Controls.GridColumn gcSchemeKey;
        protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
        
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit so the Load and TextChanged handlers are
        /// attached before either event can fire.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ebApprovalGroupName.TextChanged += new System.EventHandler(this.ebApprovalGroup_TextChanged);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// This is attached to the group-name box's TextChanged and is empty, so typing there
        /// triggers no server work.
        /// </summary>
        private void ebApprovalGroup_TextChanged(object sender, EventArgs e)
        {

        }
    }
}
