<%@ Page Language="C#" Inherits="Welririx.Billing.SetupAdvancedApprovalFormulaPopup" %>
<html>
<head><title>Formula Popup</title></head>
<body>
<form runat="server">
<w:Grid ID="CalcGrid" runat="server" KeyColumn="intName" AddRule="OnAddFormula" EditRule="OnEditFormula" DeleteRule="OnDeleteFormula">
    <w:GridColumn ID="gcDispName" runat="server" DataField="dispName" HeaderText="Formula" />
</w:Grid>
<w:NavigationBar ID="PageNavBar" runat="server">
    <w:Button ID="button1" runat="server" Text="Select" Rule="OnNavSelect" />
    <w:Button ID="button2" runat="server" Text="Add" Rule="OnAddFormula" />
    <w:Button ID="button3" runat="server" Text="Refresh" Rule="OnRefreshGrid" />
</w:NavigationBar>
</form>
</body>
</html>
