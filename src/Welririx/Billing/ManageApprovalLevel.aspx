<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<head><title>Approval Level</title></head>
<body>
<form runat="server">
<table>
<tr><td>Level name</td><td><w:EditBox ID="ebApprovalLevelName" runat="server" DataField="ApprovalLevel.ApprovalLevelName" Enabled="false" /></td></tr>
<tr><td>Approve up to</td><td><w:EditBox ID="ebApproveUpTo" runat="server" DataField="ApprovalLevel.ApproveUptoAmount" /></td></tr>
<tr><td>Bypass above</td><td><w:EditBox ID="ebBypassAbove" runat="server" DataField="ApprovalLevel.ByPassAmount" /></td></tr>
<tr><td>On approval</td><td><w:EditBox ID="ddApprovalOptionSpecifier" runat="server" DataField="ApprovalLevel.ApprovalOption" Rule="OnSelectApprovalLevelApprovalOption" />
    <asp:PlaceHolder ID="uccApprovalOption" runat="server" /></td></tr>
<tr><td>On rejection</td><td><w:EditBox ID="ddRejectionOptionSpecifier" runat="server" DataField="ApprovalLevel.RejectionOption" Rule="OnSelectApprovalLevelRejectionOption" />
    <asp:PlaceHolder ID="uccRejectionOption" runat="server" /></td></tr>
</table>
<w:Grid ID="gridApprovalRoles" runat="server" KeyColumn="gcInternalApprovalRoleID" AddRule="ApprovalRolePopupSearch" DeleteRule="DeleteApprovalRole">
    <w:GridColumn ID="gcApprovalRoleName" runat="server" DataField="gcApprovalRoleName" HeaderText="Approval role" />
</w:Grid>
<w:NavigationBar ID="nbApprovalLevel" runat="server">
    <w:Button ID="btnApprovalLevelSave" runat="server" Text="Save" Rule="OnSaveRecord" Enabled="false" />
</w:NavigationBar>
</form>
</body>
</html>
