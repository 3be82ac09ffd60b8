<%@ Control Language="C#" Inherits="Welririx.Billing.ApprovalLevelOptionFormula" %>
Formula <w:EditBox ID="ebApprovalOptionFormula" runat="server" DataField="ApprovalLevel.ApprovalOptionFormula.HandlerDisplayName"
    Rule="OnFormulaModeTextChangeNoBlanks" LookupRule="OnFormulaPopup" />
