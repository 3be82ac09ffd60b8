<%@ Control Language="C#" %>
<table>
<tr><td>Group name</td><td><w:EditBox ID="ebGroupName" runat="server" DataField="ApprovalGroup.ApprovalGroupName" Enabled="false" /></td></tr>
<tr><td>Scheme selection formula</td><td><w:EditBox ID="ebApprovalSchemeFormula" runat="server" DataField="ApprovalGroup.SchemeFormula.HandlerDisplayName" Enabled="false" /></td></tr>
</table>
