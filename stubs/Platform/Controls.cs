// Stand-in for the maker's platform: the web controls of a view. Each keeps its state in the
// view's frame under its decorated name and raises the rules its markup names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public abstract class WControl : Control
    {
        internal Page Host { get { return Page as Page; } }
        internal string Name { get { return Host.NameOf(this); } }
        internal virtual bool HasValue { get { return false; } }

        internal virtual object ReadValue(string posted) { return null; }

        internal bool Attribute(string attribute, bool fallback)
        {
            return Host.Attribute(Name, attribute, fallback);
        }

        /// <summary>An onclick or onchange handler that posts the rule.</summary>
        protected static string Js(params string[] args)
        {
            return HttpUtility.HtmlAttributeEncode("return wx(" + string.Join(",", args.Select(a => "'" + HttpUtility.JavaScriptStringEncode(a) + "'")) + ")");
        }

        protected static string Encode(object text)
        {
            return HttpUtility.HtmlEncode(Converter.CastToString(text));
        }

        protected void WriteValidation(HtmlTextWriter writer)
        {
            string message = Host.ValidationFor(Name);
            if (message != null)
                writer.Write(" <span class=\"validation\">" + Encode(message) + "</span>");
        }
    }

    /// <summary>
    /// A text box, or a list when bound to an enum property. DataField "Alias.Property" binds it
    /// to a component of CompList; a longer path (a formula's name) is shown but not written back.
    /// </summary>
    public class EditBox : WControl
    {
        public EditBox() { Enabled = true; }

        public string DataField { get; set; }
        public string Rule { get; set; }
        public string LookupRule { get; set; }
        public bool Enabled { get; set; }
        public event System.EventHandler TextChanged;

        internal override bool HasValue { get { return true; } }

        internal string Text
        {
            get
            {
                string value = Host.Frame.Values[Name] as string;
                PropertyInfo property;
                object target = Bound(out property);
                return value ?? (target == null ? NullDefault.StringDefault : Converter.CastToString(property.GetValue(target, null)));
            }
        }

        internal override object ReadValue(string posted)
        {
            string before = Text;
            if (posted == null)
                return before;
            Host.Frame.Values[Name] = posted;
            WriteBack(posted);
            if (posted != before && TextChanged != null)
                TextChanged(this, EventArgs.Empty);
            return posted;
        }

        private object Bound(out PropertyInfo property)
        {
            property = null;
            if (DataField == null)
                return null;
            string[] path = DataField.Split('.');
            object target = Host.Applet.CompList.GetByID(path[0]);
            for (int i = 1; target != null && i < path.Length; i++)
            {
                property = target.GetType().GetProperty(path[i]);
                if (i < path.Length - 1)
                    target = property.GetValue(target, null);
            }
            return target;
        }

        private void WriteBack(string posted)
        {
            PropertyInfo property;
            object target = Bound(out property);
            if (target == null || DataField.Split('.').Length != 2)
                return;
            Type type = property.PropertyType;
            try
            {
                object value = type.IsEnum ? Enum.Parse(type, posted)
                             : Convert.ChangeType(posted.Length == 0 && type != typeof(string) ? "0" : posted, type, CultureInfo.InvariantCulture);
                property.SetValue(target, value, null);
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is ArgumentException)
            {
                Host.Errors[Name] = exception.Message;
                Host.Desk.Validation[Name] = "Invalid value";
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Attribute("Visible", true))
                return;
            bool enabled = Attribute("Enabled", Enabled);
            string common = " name=\"" + Name + "\" id=\"" + Name + "\"" + (enabled ? "" : " disabled")
                          + (Rule == null ? "" : " onchange=\"" + Js(Rule, Name) + "\"");
            PropertyInfo property;
            Bound(out property);
            if (property != null && property.PropertyType.IsEnum)
            {
                writer.Write("<select" + common + ">");
                foreach (string option in Enum.GetNames(property.PropertyType))
                    writer.Write("<option" + (option == Text ? " selected" : "") + ">" + option + "</option>");
                writer.Write("</select>");
            }
            else
                writer.Write("<input type=\"text\"" + common + " value=\"" + Encode(Text) + "\"/>");
            if (LookupRule != null && enabled)
                writer.Write(" <a href=\"#\" class=\"lookup\" onclick=\"" + Js(LookupRule, Name) + "\">...</a>");
            WriteValidation(writer);
        }
    }

    public class Button : WControl
    {
        public Button() { Enabled = true; }

        public string Text { get; set; }
        public string Rule { get; set; }
        public bool Enabled { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<button type=\"button\" id=\"" + Name + "\"" + (Attribute("Enabled", Enabled) ? "" : " disabled")
                + " onclick=\"" + Js(Rule, Name) + "\">" + Encode(Text) + "</button> ");
        }
    }

    public class NavigationBar : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"navbar\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>Holds the search fields and the result grid of a search layout.</summary>
    public class SearchGridLayout : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"search\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    public class GridColumn : Control
    {
        public string DataField { get; set; }
        public string HeaderText { get; set; }

        protected override void Render(HtmlTextWriter writer) { }
    }

    internal class GridModel
    {
        public DataTable Data;
        public string KeyColumn;
        public string Selected;
        public List<string[]> Columns;
    }

    /// <summary>
    /// Draws its DataTable with a choice per row; its add, edit and delete actions raise the rules
    /// its markup names (edit and delete with the row's key).
    /// </summary>
    public class Grid : WControl
    {
        private string keyColumn;

        public string KeyColumn
        {
            get { return keyColumn; }
            set { keyColumn = value; if (Host != null) Model.KeyColumn = value; }
        }

        public string AddRule { get; set; }
        public string EditRule { get; set; }
        public string DeleteRule { get; set; }

        /// <summary>Access ids are kept, but actions are shown without an access check.</summary>
        public int AddAccessID { get; set; }
        public int EditAccessID { get; set; }
        public int DeleteAccessID { get; set; }

        public bool CanEdit { set { Host.Frame.Attributes[Name + "|CanEdit"] = value; } }
        public bool CanAdd { set { Host.Frame.Attributes[Name + "|CanAdd"] = value; } }
        public bool CanDelete { set { Host.Frame.Attributes[Name + "|CanDelete"] = value; } }

        internal GridModel Model
        {
            get
            {
                GridModel model = Host.Frame.Models[Name] as GridModel;
                if (model == null)
                    Host.Frame.Models[Name] = model = new GridModel
                    {
                        KeyColumn = keyColumn,
                        Columns = Controls.OfType<GridColumn>().Select(c => new[] { c.DataField, c.HeaderText ?? c.DataField }).ToList()
                    };
                return model;
            }
        }

        public Result AddData(DataTable data)
        {
            Model.Data = data.Copy();
            return Result.Success;
        }

        internal override bool HasValue { get { return true; } }

        /// <summary>A deleted row leaves the grid at once, as on the client; the rule may bind it again.</summary>
        internal override object ReadValue(string posted)
        {
            if (posted != null)
                Model.Selected = posted;
            bool deleting = Host.SourceId == Name && Host.Request.Form["__RULE"] == DeleteRule;
            GridState state = new GridState(Model, Model.Selected, deleting ? Host.Request.Form["__PARAM"] : null);
            if (deleting)
                foreach (DataRow row in Model.Data.Rows.Cast<DataRow>().Where(r => Converter.CastToString(r[Model.KeyColumn]) == Host.Request.Form["__PARAM"]).ToList())
                    Model.Data.Rows.Remove(row);
            return state;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            GridModel model = Model;
            bool enabled = Attribute("Enabled", true);
            bool edit = enabled && EditRule != null && Attribute("CanEdit", true);
            bool delete = enabled && DeleteRule != null && Attribute("CanDelete", true);
            List<string[]> columns = model.Columns.Count > 0 || model.Data == null ? model.Columns
                : model.Data.Columns.Cast<DataColumn>().Select(c => new[] { c.ColumnName, c.Caption }).ToList();
            writer.Write("<table class=\"grid\" id=\"" + Name + "\"><tr><th></th>");
            foreach (string[] column in columns)
                writer.Write("<th>" + Encode(column[1]) + "</th>");
            writer.Write("<th></th></tr>");
            if (model.Data != null)
                foreach (DataRow row in model.Data.Rows)
                {
                    string key = model.KeyColumn == null ? "" : Converter.CastToString(row[model.KeyColumn]);
                    writer.Write("<tr><td><input type=\"radio\" name=\"" + Name + "\" value=\"" + Encode(key) + "\""
                        + (key == model.Selected ? " checked" : "") + (enabled ? "" : " disabled") + "/></td>");
                    foreach (string[] column in columns)
                        writer.Write("<td>" + (row.Table.Columns.Contains(column[0]) ? Encode(row[column[0]]) : "") + "</td>");
                    writer.Write("<td>");
                    if (edit)
                        writer.Write("<a href=\"#\" class=\"edit\" onclick=\"" + Js(EditRule, Name, key) + "\">Edit</a> ");
                    if (delete)
                        writer.Write("<a href=\"#\" class=\"delete\" onclick=\"" + Js(DeleteRule, Name, key) + "\">Delete</a>");
                    writer.Write("</td></tr>");
                }
            writer.Write("</table>");
            if (enabled && AddRule != null && Attribute("CanAdd", true))
                writer.Write("<a href=\"#\" class=\"add\" onclick=\"" + Js(AddRule, Name) + "\">Add</a>");
            WriteValidation(writer);
        }
    }

    /// <summary>The posted value of a grid.</summary>
    public class GridState
    {
        private readonly GridModel model;

        internal GridState(GridModel model, string selectedKey, string deletedKey)
        {
            this.model = model;
            SelectedKey = selectedKey;
            SelectedRows = new List<GridRow>();
            DeletedKeys = new List<object>();
            if (model.Data == null || model.KeyColumn == null)
                return;
            foreach (DataRow row in model.Data.Rows)
                if (selectedKey != null && Converter.CastToString(row[model.KeyColumn]) == selectedKey)
                    SelectedRows.Add(new GridRow(row));
            if (deletedKey != null)
                DeletedKeys.Add(Convert.ChangeType(deletedKey, model.Data.Columns[model.KeyColumn].DataType, CultureInfo.InvariantCulture));
        }

        public object SelectedKey { get; private set; }
        public List<GridRow> SelectedRows { get; private set; }
        public List<object> DeletedKeys { get; private set; }

        public Result AddData(DataTable data)
        {
            model.Data = data.Copy();
            return Result.Success;
        }

        public Result AddData(DataTable data, bool keepSelection)
        {
            if (!keepSelection)
                model.Selected = null;
            return AddData(data);
        }

        public class GridRow
        {
            internal GridRow(DataRow row)
            {
                Cells = row.Table.Columns.Cast<DataColumn>()
                    .ToDictionary(c => c.ColumnName, c => new GridCell(row[c]), StringComparer.OrdinalIgnoreCase);
            }

            public Dictionary<string, GridCell> Cells { get; private set; }
        }

        public class GridCell
        {
            internal GridCell(object value) { Value = value; }

            public object Value { get; private set; }
        }
    }

    /// <summary>
    /// The posted value of a tree. It is a Control, as the tree is no data entry: code that
    /// disables every posted data value passes it by.
    /// </summary>
    public class TreeSelectionState : Control
    {
        internal TreeSelectionState(string actionNodeId) { ActionNodeId = actionNodeId; }

        public string ActionNodeId { get; private set; }
    }

    public class MenuCommand
    {
        public MenuCommand(string caption, string ruleName)
        {
            Caption = caption;
            RuleName = ruleName;
        }

        public string Caption { get; private set; }
        public string RuleName { get; private set; }
        public string ServerRuleParameter { get; set; }

        /// <summary>Kept, but menus are shown without an access check.</summary>
        public int ViewAccessId { get; set; }
    }

    public class TreeNodeWeb
    {
        internal bool Loaded;
        internal bool Expanded;

        public TreeNodeWeb(string nodeId, string text)
        {
            NodeId = nodeId;
            Text = text;
            Children = new List<TreeNodeWeb>();
            ContextMenu = new List<MenuCommand>();
        }

        public string NodeId { get; private set; }
        public string Text { get; private set; }
        public string IconUrl { get; set; }
        public bool MightHaveChildren { get; set; }
        public List<TreeNodeWeb> Children { get; private set; }
        public List<MenuCommand> ContextMenu { get; private set; }
    }

    /// <summary>The nodes of a tree, kept in the view's frame.</summary>
    internal class TreeModel
    {
        public readonly TreeNodeWeb Root = new TreeNodeWeb(null, null);
        public string Name;
        public string Selected;
        public string ExpandRule;
        public string SelectRule;

        public TreeNodeWeb Find(string nodeId)
        {
            return Find(Root, nodeId);
        }

        private static TreeNodeWeb Find(TreeNodeWeb node, string nodeId)
        {
            if (node.NodeId == nodeId)
                return node;
            return node.Children.Select(child => Find(child, nodeId)).FirstOrDefault(found => found != null);
        }

        /// <summary>The expander link: a loaded node opens or closes, another one loads.</summary>
        public void Toggle(Page page, string nodeId)
        {
            TreeNodeWeb node = Find(nodeId);
            if (node != null && node.Loaded)
                node.Expanded = !node.Expanded;
            else
                Expand(page, nodeId);
        }

        /// <summary>Expanding a node that has not been loaded raises the expand rule for it.</summary>
        public void Expand(Page page, string nodeId)
        {
            TreeNodeWeb node = Find(nodeId);
            if (node == null || !node.MightHaveChildren)
                return;
            node.Expanded = true;
            if (!node.Loaded)
            {
                node.Loaded = true;
                page.RaiseRule(ExpandRule, Name, nodeId);
            }
        }

        public void Select(Page page, string nodeId)
        {
            Selected = nodeId;
            page.RaiseRule(SelectRule, Name, nodeId);
        }

        public void Reset(string nodeId)
        {
            TreeNodeWeb node = Find(nodeId);
            if (node == null)
                return;
            node.Children.Clear();
            node.Loaded = false;
            node.Expanded = false;
            node.MightHaveChildren = true;
        }

        public void NoMoreNodes(string nodeId)
        {
            TreeNodeWeb node = Find(nodeId);
            if (node != null)
                node.MightHaveChildren = node.Expanded = false;
        }

        public void Add(string parentNodeId, TreeNodeWeb child)
        {
            TreeNodeWeb parent = Find(parentNodeId);
            if (parent == null)
                return;
            parent.Children.RemoveAll(c => c.NodeId == child.NodeId);
            parent.Children.Add(child);
            parent.MightHaveChildren = true;
        }
    }

    /// <summary>
    /// Markup names the rules and the first node: RootId, RootText and RootMenu, a caption
    /// that raises MenuRule with the caption as its parameter.
    /// </summary>
    public class Tree : WControl
    {
        public string ExpandRule { get; set; }
        public string SelectRule { get; set; }
        public string RootId { get; set; }
        public string RootText { get; set; }
        public string RootMenu { get; set; }
        public string MenuRule { get; set; }

        public TreeNodeWeb RootNode { get { return Model.Root; } }

        internal TreeModel Model
        {
            get
            {
                TreeModel model = Host.Frame.Models[Name] as TreeModel;
                if (model == null)
                {
                    model = new TreeModel { Name = Name, ExpandRule = ExpandRule, SelectRule = SelectRule };
                    TreeNodeWeb first = new TreeNodeWeb(RootId, RootText);
                    MenuCommand menu = new MenuCommand(RootMenu, MenuRule);
                    menu.ServerRuleParameter = RootMenu;
                    first.ContextMenu.Add(menu);
                    model.Root.Children.Add(first);
                    Host.Frame.Models[Name] = model;
                }
                return model;
            }
        }

        internal override bool HasValue { get { return true; } }

        internal override object ReadValue(string posted)
        {
            return new TreeSelectionState(posted ?? Model.Selected);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + Name + "\" value=\"" + Encode(Model.Selected) + "\"/><ul class=\"tree\">");
            foreach (TreeNodeWeb node in Model.Root.Children)
                Render(writer, node);
            writer.Write("</ul>");
        }

        private void Render(HtmlTextWriter writer, TreeNodeWeb node)
        {
            writer.Write("<li id=\"node-" + Encode(node.NodeId) + "\">");
            if (node.MightHaveChildren)
                writer.Write("<a href=\"#\" class=\"expander\" onclick=\"" + Js(ExpandRule, Name, "", node.NodeId) + "\">" + (node.Expanded ? "-" : "+") + "</a> ");
            writer.Write("<a href=\"#\" class=\"node " + node.IconUrl + (node.NodeId == Model.Selected ? " selected" : "") + "\" onclick=\""
                + Js(SelectRule, Name, "", node.NodeId) + "\">" + Encode(node.Text) + "</a>");
            foreach (MenuCommand menu in node.ContextMenu)
                writer.Write(" <a href=\"#\" class=\"menu\" onclick=\"" + Js(menu.RuleName, Name, menu.ServerRuleParameter ?? "", node.NodeId) + "\">" + Encode(menu.Caption) + "</a>");
            if (node.Expanded)
            {
                writer.Write("<ul>");
                foreach (TreeNodeWeb child in node.Children)
                    Render(writer, child);
                writer.Write("</ul>");
            }
            writer.Write("</li>");
        }
    }
}
