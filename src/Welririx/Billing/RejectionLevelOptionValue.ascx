<%@ Control Language="C#" %>
Level <w:EditBox ID="ebRejectionOptionValueName" runat="server" Rule="OnValueModeTextChange" LookupRule="OnApprovalLevelPopupClick" />
<w:EditBox ID="ebRejectionOptionValue" runat="server" DataField="ApprovalLevel.RejectionOptionSpecific.ApprovalLevelKey" Enabled="false" />
