<%@ Control Language="C#" %>
Formula <w:EditBox ID="ebRejectionOptionFormula" runat="server" DataField="ApprovalLevel.RejectionOptionFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeNoBlanks" LookupRule="OnFormulaPopup" />
