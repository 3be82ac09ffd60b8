<%@ Control Language="C#" %>
<w:SearchGridLayout ID="SearchGridLayout1" runat="server">
    <w:Grid ID="grdApprovalRoles" runat="server">
        <w:GridColumn ID="gcApprovalRoleName" runat="server" DataField="ApprovalRole.ApprovalRoleName" HeaderText="Approval role" />
    </w:Grid>
</w:SearchGridLayout>
