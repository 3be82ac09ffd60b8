<%@ Control Language="C#" %>
<table>
<tr><td>Level name</td><td><w:EditBox ID="ebApprovalLevelName" runat="server" DataField="ApprovalLevel.ApprovalLevelName" /></td></tr>
<tr><td>Approve up to</td><td><w:EditBox ID="ebApproveUpTo" runat="server" DataField="ApprovalLevel.ApproveUptoAmount" /></td></tr>
<tr><td>Bypass above</td><td><w:EditBox ID="ebBypassAbove" runat="server" DataField="ApprovalLevel.ByPassAmount" /></td></tr>
<tr><td>On approval</td><td><w:EditBox ID="ddApprovalOptionSpecifier" runat="server" DataField="ApprovalLevel.ApprovalOption" />
    <asp:PlaceHolder ID="uccApprovalOption" runat="server" /></td></tr>
<tr><td>On rejection</td><td><w:EditBox ID="ddRejectionOptionSpecifier" runat="server" DataField="ApprovalLevel.RejectionOption" />
    <asp:PlaceHolder ID="uccRejectionOption" runat="server" /></td></tr>
</table>
<w:Grid ID="gridApprovalRoles" runat="server" KeyColumn="gcInternalApprovalRoleID">
    <w:GridColumn ID="gcApprovalRoleName" runat="server" DataField="gcApprovalRoleName" HeaderText="Approval role" />
</w:Grid>
