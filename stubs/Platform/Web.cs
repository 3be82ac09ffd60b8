// Stand-in for the maker's platform: the start handler (Open.axd) that opens an applet by moniker,
// and the page (View.axd) of views that an applet builds in code.
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Page = Welririx.UI.Web.Controls.Page;

namespace Welririx.UI.Web
{
    /// <summary>
    /// Opens ?applet=Moniker (else the StartApplet setting) afresh with its InitView that takes the
    /// given ?arg= values, then shows its top view.
    /// </summary>
    public class Launcher : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            Desk desk = Desk.Reset();
            string moniker = context.Request.QueryString["applet"] ?? System.Web.Configuration.WebConfigurationManager.AppSettings["StartApplet"];
            object[] args = (context.Request.QueryString.GetValues("arg") ?? new string[0]).Cast<object>().ToArray();
            VisualApplet applet = desk.Create(ServerApplication.FindType(moniker), null, null);
            Result result = Rules.Invoke(applet, "InitView", args);
            if (!result.IsSuccess)
                desk.Messages.Add(new Message { Text = result.Description });
            if (desk.Top == null)
                context.Response.Write(HttpUtility.HtmlEncode(result.Description));
            else
                context.Response.Redirect(desk.Top.BrowserUrl);
        }
    }

    public class ViewPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            HtmlForm form = new HtmlForm();
            Controls.Add(new LiteralControl("<html><body>"));
            Controls.Add(form);
            Controls.Add(new LiteralControl("</body></html>"));
            base.OnInit(e);
            Applet.BuildView(this, form);
        }
    }
}
