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

namespace DelinquencySetupApplet
{
	/// <summary>
	/// User control holding one option value for an approval level.
	/// </summary>
	public class ApprovalLevelOptionValue : System.Web.UI.UserControl
	{
        protected global::Welririx.UI.Web.Controls.EditBox ebApprovalOptionValue;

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
			// Wires Page_Load before base.OnInit so the Load handler is registered.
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
