<%@ Control Language="C#" Inherits="Welririx.Billing.ApprovalSchemeLookup" %>
<w:SearchGridLayout ID="SearchGridLayout1" runat="server">
Group <w:EditBox ID="ebApprovalGroupName" runat="server" />
Scheme <w:EditBox ID="ebSchemeName" runat="server" LookupRule="OpenApprovalSchemePopup" />
<w:Grid ID="gdApprovalSchemeLookup" runat="server">
    <w:GridColumn ID="gcGroupName" runat="server" DataField="ApprovalScheme.ApprovalGroup.ApprovalGroupName" HeaderText="Group" />
    <w:GridColumn ID="gcSchemeName" runat="server" DataField="ApprovalScheme.SchemeName" HeaderText="Scheme" />
</w:Grid>
</w:SearchGridLayout>
