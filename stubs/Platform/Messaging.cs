// Stand-in for the maker's platform: the commands an applet queues for its view. The page
// applies them after the rule, acting on the view's state as the client would.
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Messaging
{
    public abstract class Command
    {
        internal abstract void Apply(Page page);
    }

    public abstract class TreeCommand : Command
    {
        private readonly string treeId;
        protected readonly string NodeId;

        protected TreeCommand(string treeId, string nodeId)
        {
            this.treeId = treeId;
            NodeId = nodeId;
        }

        internal override void Apply(Page page)
        {
            TreeModel tree = page.Frame.Models[page.Decorated(treeId) ?? treeId] as TreeModel;
            if (tree != null)
                Apply(page, tree);
        }

        internal abstract void Apply(Page page, TreeModel tree);
    }

    public class CmdTreeExpandNode : TreeCommand
    {
        public CmdTreeExpandNode(string treeId, string nodeId) : base(treeId, nodeId) { }

        internal override void Apply(Page page, TreeModel tree) { tree.Expand(page, NodeId); }
    }

    public class CmdTreeSelectNode : TreeCommand
    {
        public CmdTreeSelectNode(string treeId, string nodeId) : base(treeId, nodeId) { }

        internal override void Apply(Page page, TreeModel tree) { tree.Select(page, NodeId); }
    }

    /// <summary>Drops the node's children, so that expanding it loads them again.</summary>
    public class CmdResetNode : TreeCommand
    {
        public CmdResetNode(string treeId, string nodeId) : base(treeId, nodeId) { }

        internal override void Apply(Page page, TreeModel tree) { tree.Reset(NodeId); }
    }

    public class CmdNoMoreTreeNodes : TreeCommand
    {
        public CmdNoMoreTreeNodes(string treeId, string nodeId) : base(treeId, nodeId) { }

        internal override void Apply(Page page, TreeModel tree) { tree.NoMoreNodes(NodeId); }
    }

    public class CmdAddTreeNode : TreeCommand
    {
        private readonly TreeNodeWeb node;

        public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node) : base(treeId, parentNodeId)
        {
            this.node = node;
        }

        internal override void Apply(Page page, TreeModel tree) { tree.Add(NodeId, node); }
    }

    /// <summary>A message shown beside the control; on top when the view has no such control.</summary>
    public class CmdSetValidationMsg : Command
    {
        private readonly string controlId;
        private readonly string message;

        public CmdSetValidationMsg(string controlId, string message)
        {
            this.controlId = controlId;
            this.message = message;
        }

        internal override void Apply(Page page)
        {
            page.Desk.Validation[controlId ?? ""] = message;
        }
    }

    public class CmdSetControlAttribute : Command
    {
        private readonly string controlId;
        private readonly string attribute;
        private readonly object value;

        public CmdSetControlAttribute(string controlId, string attribute, object value)
        {
            this.controlId = controlId;
            this.attribute = attribute;
            this.value = value;
        }

        internal override void Apply(Page page)
        {
            page.Frame.Attributes[controlId + "|" + attribute] = value;
        }
    }

    public class CmdSetInternalButtonDisabled : Command
    {
        private readonly string buttonId;
        private readonly bool disabled;

        public CmdSetInternalButtonDisabled(string buttonId, bool disabled)
        {
            this.buttonId = buttonId;
            this.disabled = disabled;
        }

        internal override void Apply(Page page)
        {
            page.Frame.Attributes[(page.Decorated(buttonId) ?? buttonId) + "|Enabled"] = !disabled;
        }
    }

    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType
        {
            OK,
            YesNo
        }

        private readonly string text;
        private readonly MessageBoxType type;

        public CmdShowMessageBox(string text, MessageBoxType type)
        {
            this.text = text;
            this.type = type;
        }

        internal override void Apply(Page page)
        {
            page.Desk.Messages.Add(new Message { Text = text, YesNo = type == MessageBoxType.YesNo });
        }
    }
}
