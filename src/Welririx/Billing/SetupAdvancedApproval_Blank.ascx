<%@ Control Language="C#" Inherits="AdvancedApprovalSetupApplet.SetupAdvancedApproval_Blank" %>
<div class="blank"></div>
