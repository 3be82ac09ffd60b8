<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<head><title>Approval Scheme</title></head>
<body>
<form runat="server">
<table>
<tr><td>Scheme name</td><td><w:EditBox ID="ebSchemeName" runat="server" DataField="ApprovalScheme.SchemeName" Enabled="false" /></td></tr>
<tr><td>Priority</td><td><w:EditBox ID="ebOrder" runat="server" DataField="ApprovalScheme.PriorityOrder" /></td></tr>
<tr><td>Approval style</td><td><w:EditBox ID="ddApprovalStyle" runat="server" DataField="ApprovalScheme.ApprovalStyle" Rule="OnApprovalStyleChange" /></td></tr>
<tr><td>Initial level formula</td><td><w:EditBox ID="ebInitialApprovalLevelFormula" runat="server" DataField="ApprovalScheme.InitialLevelFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
<tr><td>Early rejection formula</td><td><w:EditBox ID="ebEarlyRejectionFormula" runat="server" DataField="ApprovalScheme.EarlyRejectionFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
<tr><td>Early final approval formula</td><td><w:EditBox ID="ebEarlyFinalApprovalFormula" runat="server" DataField="ApprovalScheme.EarlyFinalApprovalFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
<tr><td>Post final approval formula</td><td><w:EditBox ID="ebPostFinalApprovalFormula" runat="server" DataField="ApprovalScheme.PostFinalApprovalFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
<tr><td>Post rejection formula</td><td><w:EditBox ID="ebPostRejectionFormula" runat="server" DataField="ApprovalScheme.PostRejectionFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeAllowBlanks" LookupRule="OnFormulaPopup" /></td></tr>
</table>
<w:NavigationBar ID="nbApprovalScheme" runat="server">
    <w:Button ID="btnApprovalSchemeSave" runat="server" Text="Save" Rule="OnSaveRecord" Enabled="false" />
</w:NavigationBar>
</form>
</body>
</html>
