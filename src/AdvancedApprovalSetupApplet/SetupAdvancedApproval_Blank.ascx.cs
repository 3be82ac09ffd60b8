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

namespace AdvancedApprovalSetupApplet
{
	/// <summary>
	/// Empty placeholder control with no fields and no logic.
	/// </summary>
	public class SetupAdvancedApproval_Blank : System.Web.UI.UserControl
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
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
			// Keeps the designer's Load wiring ahead of base initialisation.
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
}
