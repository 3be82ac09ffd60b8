<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<head><title>Approval Group</title></head>
<body>
<form runat="server">
<table>
<tr><td>Group name</td><td><w:EditBox ID="ebGroupName" runat="server" DataField="ApprovalGroup.ApprovalGroupName" Enabled="false" /></td></tr>
<tr><td>Scheme selection formula</td><td><w:EditBox ID="ebApprovalSchemeFormula" runat="server" DataField="ApprovalGroup.SchemeFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
</table>
<w:NavigationBar ID="nbApprovalGroup" runat="server">
    <w:Button ID="btnApprovalGroupTypeSave" runat="server" Text="Save" Rule="OnSaveRecord" Enabled="false" />
</w:NavigationBar>
</form>
</body>
</html>
