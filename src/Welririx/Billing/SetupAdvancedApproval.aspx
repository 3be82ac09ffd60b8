<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<head><title>Approval Setup</title></head>
<body>
<form runat="server">
<table><tr>
<td valign="top">
<w:Tree ID="trApprovalSetupTree" runat="server" ExpandRule="OnExpandNode" SelectRule="OnSelectNode"
        RootId="Setup_0_0_0" RootText="Approval Setup" RootMenu="Create Approval Group" MenuRule="OnContextMenuClick" />
</td>
<td valign="top"><asp:PlaceHolder ID="uccTypes" runat="server" /></td>
</tr></table>
</form>
</body>
</html>
