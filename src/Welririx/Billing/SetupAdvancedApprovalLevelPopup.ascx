<%@ Control Language="C#" Inherits="Welririx.Billing.SetupAdvancedApprovalLevelPopup" %>
<w:SearchGridLayout ID="SearchGridLayout1" runat="server">
    <w:Grid ID="grdApprovalLevel" runat="server">
        <w:GridColumn ID="gcApprovalLevelKey" runat="server" DataField="ApprovalLevel.ApprovalLevelKey" HeaderText="Key" />
        <w:GridColumn ID="gcApprovalLevelName" runat="server" DataField="ApprovalLevel.ApprovalLevelName" HeaderText="Approval level" />
    </w:Grid>
</w:SearchGridLayout>
