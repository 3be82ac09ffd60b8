// Stand-in for the maker's platform: the base of every view page. It finds the view's applet,
// loads swapped user controls, collects posted values, raises the posted rule, applies the
// queued commands and shows the messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Messaging;

namespace Welririx.UI.Web.Controls
{
    public class Page : System.Web.UI.Page, IRequiresSessionState
    {
        private const string SCRIPT = "<script>function wx(r,s,p,v){var f=document.forms[0];f.__RULE.value=r;f.__SOURCE.value=s;"
            + "f.__PARAM.value=p||'';if(v!==undefined&&f[s])f[s].value=v;f.submit();return false;}</script>";

        internal Desk Desk;
        internal Frame Frame;
        internal string SourceId;
        internal readonly Hashtable ControlValues = new Hashtable();
        internal readonly Hashtable Errors = new Hashtable();
        private readonly Queue<Command> commands = new Queue<Command>();
        private readonly HashSet<Control> swapHosts = new HashSet<Control>();
        private readonly Dictionary<string, Control> byName = new Dictionary<string, Control>();
        private readonly Dictionary<string, string> byId = new Dictionary<string, string>();
        private bool draining;

        internal VisualApplet Applet { get { return Desk.Instance(Frame.ContextId); } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnableViewState = false;
            Desk = Desk.Current;
            int id;
            int.TryParse(Request.QueryString["f"], out id);
            Frame = Desk.Frames.FirstOrDefault(f => f.Id == id);
            if (Frame == null)
                Response.Redirect(Desk.Top == null ? "~/" : Desk.Top.BrowserUrl);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (KeyValuePair<string, string> swap in Frame.Swaps.ToList())
            {
                Index();
                LoadInto(Find(swap.Key), swap.Value);
            }
            Index();
            bool post = Request.HttpMethod == "POST";
            SourceId = post ? Request.Form["__SOURCE"] : null;
            foreach (KeyValuePair<string, Control> control in byName.ToList())
                Collect(control.Key, control.Value, post);
            if (!Frame.Loaded)
            {
                Frame.Loaded = true;
                Call(() => Applet.InitialLoad());
            }
            List<object[]> pending = Frame.Pending.ToList();
            Frame.Pending.Clear();
            foreach (object[] call in pending)
                Call(() => Rules.Invoke(Desk.Instance((string)call[0]), (string)call[1], (object[])call[2]));
            if (post && Desk.Top == Frame && !string.IsNullOrEmpty(Request.Form["__RULE"]))
                RunRule(Request.Form["__RULE"], Request.Form["__PARAM"]);
            if (Desk.Top != Frame)
                Response.Redirect(Desk.Top == null ? "~/" : Desk.Top.BrowserUrl);
        }

        private void Collect(string name, Control control, bool post)
        {
            WControl value = control as WControl;
            if (value != null && value.HasValue)
                ControlValues[name] = value.ReadValue(post ? Request.Form[name] : null);
        }

        /// <summary>The tree's own expand and select links act on its model before its rule runs.</summary>
        private void RunRule(string rule, string parameter)
        {
            TreeModel tree = Frame.Models[SourceId ?? ""] as TreeModel;
            string node = tree == null ? null : ((TreeSelectionState)ControlValues[SourceId]).ActionNodeId;
            if (tree != null && rule == tree.ExpandRule)
                tree.Toggle(this, node);
            else if (tree != null && rule == tree.SelectRule)
                tree.Select(this, node);
            else if (rule == "__close")
                Close();
            else
                Call(() => Rules.Rule(Applet, rule, parameter));
        }

        /// <summary>The close box of a modal view: a child applet closes without calling back.</summary>
        private void Close()
        {
            Desk.Frames.Remove(Frame);
            AppletContext context = Desk.Applets[Frame.ContextId];
            if (context.ParentId != null && Desk.TopOf(context.Id) == null)
                Applet.End();
        }

        internal void RaiseRule(string rule, string source, string node)
        {
            ControlValues[source] = new TreeSelectionState(node);
            SourceId = source;
            Call(() => Rules.Invoke(Applet, rule, new object[0]));
        }

        internal Result Call(Func<Result> action)
        {
            Result result;
            try
            {
                result = action();
            }
            catch (Exception exception)
            {
                Exception cause = exception is TargetInvocationException ? exception.InnerException : exception;
                result = new Result(this, 1, ResultSeverity.Error, cause.GetType().Name + ": " + cause.Message);
            }
            if (result != null && !result.IsSuccess)
                Desk.Messages.Add(new Message { Text = result.Description ?? ("Failed with code " + result.Code) });
            if (!draining)
            {
                draining = true;
                while (commands.Count > 0)
                    commands.Dequeue().Apply(this);
                draining = false;
            }
            return result;
        }

        public Result AddCommand(Command command)
        {
            commands.Enqueue(command);
            return Result.Success;
        }

        private void LoadInto(Control host, string url)
        {
            if (host == null)
                return;
            host.Controls.Clear();
            host.Controls.Add(LoadControl(url));
            swapHosts.Add(host);
        }

        /// <summary>Shows the user control in the container and keeps that choice for the view.</summary>
        internal string Swap(string container, string url)
        {
            Control host = Find(container);
            string key = host == null ? container : NameOf(host);
            string prefix = key + "_";
            Frame.Swaps.RemoveAll(s => s.Key == key || s.Key.StartsWith(prefix));
            foreach (Hashtable table in new[] { Frame.Values, Frame.Attributes, Frame.Models, ControlValues })
                foreach (string stale in table.Keys.Cast<string>().Where(k => k.StartsWith(prefix)).ToList())
                    table.Remove(stale);
            Frame.Swaps.Add(new KeyValuePair<string, string>(key, url));
            if (host == null)
                return null;
            LoadInto(host, url);
            Index();
            foreach (KeyValuePair<string, Control> control in byName.Where(c => c.Key.StartsWith(prefix)))
                Collect(control.Key, control.Value, false);
            return key;
        }

        /// <summary>Records every control's decorated name.</summary>
        private void Index()
        {
            byName.Clear();
            byId.Clear();
            Index(this);
        }

        private void Index(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.ID != null)
                {
                    string name = NameOf(control);
                    byName[name] = control;
                    if (!byId.ContainsKey(control.ID))
                        byId[control.ID] = name;
                }
                Index(control);
            }
        }

        /// <summary>
        /// The bare ID on the page itself, "container_ID" inside a swapped user control and
        /// "SearchEdit_ID" for a search field of a search layout.
        /// </summary>
        internal string NameOf(Control control)
        {
            for (Control parent = control.Parent; parent != null; parent = parent.Parent)
            {
                if (control is EditBox && parent is SearchGridLayout)
                    return "SearchEdit_" + control.ID;
                if (parent is UserControl && parent.Parent != null && swapHosts.Contains(parent.Parent))
                    return NameOf(parent.Parent) + "_" + control.ID;
            }
            return control.ID;
        }

        internal string Decorated(string id)
        {
            if (id == null)
                return null;
            string name;
            return byName.ContainsKey(id) ? id : byId.TryGetValue(id, out name) ? name : null;
        }

        internal Control Find(string id)
        {
            string name = Decorated(id);
            return name == null ? null : byName[name];
        }

        internal IEnumerable<KeyValuePair<string, Control>> Named()
        {
            return byName;
        }

        internal void SetValue(string name, string value)
        {
            Frame.Values[name] = value;
            if (ControlValues.ContainsKey(name) && !(ControlValues[name] is Control))
                ControlValues[name] = value;
        }

        internal bool Attribute(string name, string attribute, bool fallback)
        {
            object value = Frame.Attributes[name + "|" + attribute];
            return value == null ? fallback : (bool)value;
        }

        internal string ValidationFor(string name)
        {
            return Desk.Validation[name] as string;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            HtmlForm form = Form ?? FindForm(this);
            if (form == null)
                return;
            form.Action = Frame.BrowserUrl;
            StringBuilder html = new StringBuilder(SCRIPT);
            html.Append("<input type=\"hidden\" name=\"__RULE\"/><input type=\"hidden\" name=\"__SOURCE\"/><input type=\"hidden\" name=\"__PARAM\"/>");
            if (Frame.Modal)
                html.Append("<div class=\"modal-title\"><b>" + HttpUtility.HtmlEncode(Frame.Title) + "</b> <a href=\"#\" class=\"close\" onclick=\"return wx('__close','')\">[x]</a></div>");
            else if (Frame.Title != null)
                html.Append("<h1>" + HttpUtility.HtmlEncode(Frame.Title) + "</h1>");
            foreach (Message message in Desk.Messages)
                html.Append("<div class=\"message\">" + HttpUtility.HtmlEncode(message.Text)
                    + (message.YesNo ? " <button type=\"button\" onclick=\"this.parentNode.style.display='none'\">Yes</button><button type=\"button\" onclick=\"this.parentNode.style.display='none'\">No</button>"
                                     : " <button type=\"button\" onclick=\"this.parentNode.style.display='none'\">OK</button>") + "</div>");
            foreach (DictionaryEntry entry in Desk.Validation)
                if (!byName.ContainsKey((string)entry.Key))
                    html.Append("<div class=\"message\">" + HttpUtility.HtmlEncode(entry.Value) + "</div>");
            form.Controls.AddAt(0, new LiteralControl(html.ToString()));
        }

        private static HtmlForm FindForm(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                HtmlForm form = control as HtmlForm ?? FindForm(control);
                if (form != null)
                    return form;
            }
            return null;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            Desk.Messages.Clear();
            Desk.Validation.Clear();
        }
    }
}
