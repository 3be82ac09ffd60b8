<%@ Control Language="C#" Inherits="DelinquencySetupApplet.ApprovalLevelOptionValue" %>
Level <w:EditBox ID="ebApprovalOptionValueName" runat="server" Rule="OnValueModeTextChange" LookupRule="OnApprovalLevelPopupClick" />
<w:EditBox ID="ebApprovalOptionValue" runat="server" DataField="ApprovalLevel.ApprovalOptionSpecific.ApprovalLevelKey" Enabled="false" />
