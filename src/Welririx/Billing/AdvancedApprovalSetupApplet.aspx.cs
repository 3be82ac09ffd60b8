/*
 * Runs the approval setup screen, which has a tree of approval groups, their schemes and each
 * scheme's levels, along with modal editors that add or update one record at a time. Expanding a
 * tree node loads its children from the database on demand. Each node id encodes the record type,
 * its keys and its ancestry, and ParseNode turns that id back into an APPROVAL_NODE. Opening an
 * editor clears or loads a component registered in SetDefaultValues and records the action, parent
 * key and node in applet state. OnSaveRecord then validates and saves from that state, and
 * OnCloseWindow reloads the record and refreshes the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using Welririx.Core.Data;
using Welririx.Core.Messaging;

namespace Welririx.Billing
{
	/// <summary>
	/// Handlers return a Result built up with +=. Many later steps are guarded by result.IsSuccess,
	/// so an early failure skips the rest of that handler and its Result comes back to the
	/// framework.
	/// </summary>
	public class AdvancedApprovalSetupApplet : VisualApplet
	{
		#region constants

		/// <summary>
		/// Prefix joined to the record names below to form the monikers passed to child applets and
		/// to formula validation.
		/// </summary>
		private const string NAMESPACE								= "Welririx.Billing.";
		private const string FAMILY_NAME                            = "Billing";
		private const string ADVANCED_APPROVAL_SETUP				= "AdvancedApprovalSetup";

		private const string APPROVAL_GROUP							= "ApprovalGroup";
		private const string APPROVAL_GROUPS						= "ApprovalGroupCollection";
		private const string APPROVAL_SCHEME						= "ApprovalScheme";
		private const string APPROVAL_SCHEMES						= "ApprovalSchemeCollection";
		private const string APPROVAL_LEVEL							= "ApprovalLevel";
		private const string APPROVAL_LEVELS						= "ApprovalLevelCollection";
		private const string APPROVAL_LEVEL_ROLE					= "ApprovalLevelRole";
		private const string APPROVAL_LEVEL_ROLES					= "ApprovalLevelRoleCollection";

        /// <summary>
        /// Child applets opened as popups: a level picker, an approval role lookup and the formula
        /// editor. Each is opened through CallChildApplet with a callback that receives the
        /// selected rows.
        /// </summary>
        private const string APPROVAL_LEVEL_POPUP_MONIKER           = NAMESPACE + "SetupAdvancedApprovalLevelPopupApplet";
        private const string APPROVAL_ROLE_POPUP_MONIKER            = NAMESPACE + "AdvancedApprovalRoleLookupApplet";
        private const string FORMULA_EDITOR_POPUP_MONIKER           = NAMESPACE + "SetupAdvancedApprovalFormulaPopupApplet"; 

        /// <summary>
        /// These monikers tell the formula editor and AppletUtilities.ValidateFormula which object
        /// owns a formula. The group owns the scheme-selection formula, the scheme owns the
        /// initial, early and post formulas, and the level owns the approval and rejection option
        /// formulas.
        /// </summary>
        private const string APPROVAL_GROUP_MONIKER                 = NAMESPACE + APPROVAL_GROUP;
        private const string APPROVAL_GROUPS_MONIKER                = NAMESPACE + APPROVAL_GROUPS;
        private const string APPROVAL_SCHEME_MONIKER                = NAMESPACE + APPROVAL_SCHEME;
        private const string APPROVAL_SCHEMES_MONIKER               = NAMESPACE + APPROVAL_SCHEMES;
        private const string APPROVAL_LEVEL_MONIKER                 = NAMESPACE + APPROVAL_LEVEL;
        private const string APPROVAL_LEVELS_MONIKER                = NAMESPACE + APPROVAL_LEVELS;
        private const string APPROVAL_LEVEL_ROLE_MONIKER            = NAMESPACE + APPROVAL_LEVEL_ROLE;
        private const string APPROVAL_LEVEL_ROLES_MONIKER           = NAMESPACE + APPROVAL_LEVEL_ROLES;

        private const string GROUP_IMAGE_FILE                       = FAMILY_NAME + "/Advanced Approval Setup/" + APPROVAL_GROUP + ".gif";
		private const string SCHEME_IMAGE_FILE						= FAMILY_NAME + "/Advanced Approval Setup/" + APPROVAL_SCHEME + ".gif";
		private const string LEVEL_IMAGE_FILE						= FAMILY_NAME + "/Advanced Approval Setup/" + APPROVAL_LEVEL + ".gif";

		private const string APPROVAL_TREE_ID                       = "trApprovalSetupTree";
		
		/// <summary>
		/// Id of the root tree node, in the four-part Type_ParentKey_NodeKey_Rest form that
		/// ParseNode expects. Its Rest part "0" has no '|' or ':', so parsing it leaves
		/// ParentNodeId at NullDefault.StringDefault. Group nodes name this id as their
		/// ParentNodeId.
		/// </summary>
		private const string ADVANCED_APPROVAL_SETUP_NODE_ID		= "Setup_0_0_0";
        /// <summary>
        /// The menu texts also act as command keys. AddContextMenu passes each text as the menu's
        /// rule parameter, and OnContextMenuClick compares the trimmed text against these same
        /// constants, so changing a label changes which popup it opens.
        /// </summary>
        private const string CREATE_GROUP_CONTEXT_MENU              = "Create Approval Group";
        private const string OPEN_GROUP_CONTEXT_MENU                = "Open Approval Group";
		private const string CREATE_SCHEME_CONTEXT_MENU				= "Create Approval Scheme";
		private const string OPEN_SCHEME_CONTEXT_MENU				= "Open Approval Scheme";
		private const string CREATE_LEVEL_CONTEXT_MENU				= "Create Approval Level";
		private const string OPEN_LEVEL_CONTEXT_MENU				= "Open Approval Level";

		/// <summary>
		/// The three add codes share one value and the three open codes share another. The same
		/// pair of view access ids therefore guards the context menus at every level of the tree.
		/// </summary>
		private const int ADD_GROUP_ACCESS_CODE						= 47278;
		private const int OPEN_GROUP_ACCESS_CODE					= 47279;
		private const int ADD_SCHEME_ACCESS_CODE					= 47278;
		private const int OPEN_SCHEME_ACCESS_CODE					= 47279;
		private const int ADD_LEVEL_ACCESS_CODE						= 47278;
		private const int OPEN_LEVEL_ACCESS_CODE					= 47279;
        private const int DEFAULT_ACCESS_CODE                       = 0;

		/// <summary>
		/// Main view page set by InitView and PageUrl. Both InitView and OnSaveRecord store this
		/// name as the current page, which InitialLoad then renders as the tree view without any
		/// editor-specific set-up.
		/// </summary>
		private const string ADVANCED_APPROVAL_PAGE					= "SetupAdvancedApproval.aspx";
		/// <summary>
		/// Empty view swapped into the "uccTypes" container when no group, scheme or level is
		/// shown, for example after an editor closes.
		/// </summary>
		private const string BLANK_PAGE								= "SetupAdvancedApproval_Blank.ascx";

		/// <summary>
		/// User controls swapped into the approval option container according to the level's
		/// ApprovalOption: formula entry, specific level entry, or nothing.
		/// </summary>
		private const string APPROVAL_OPTION_FORMULA_PAGE			= "ApprovalLevelOptionFormula.ascx";
		private const string APPROVAL_OPTION_VALUE_PAGE				= "ApprovalLevelOptionValue.ascx";
		private const string APPROVAL_OPTION_BLANK_PAGE				= "ApprovalLevelOptionBlank.ascx";

		/// <summary>
		/// Rejection counterparts of the three option views, chosen from the level's
		/// RejectionOption in the same way.
		/// </summary>
		private const string REJECTION_OPTION_FORMULA_PAGE			= "RejectionLevelOptionFormula.ascx";
		private const string REJECTION_OPTION_VALUE_PAGE			= "RejectionLevelOptionValue.ascx";
		private const string REJECTION_OPTION_BLANK_PAGE			= "RejectionLevelOptionBlank.ascx";

		/// <summary>
		/// Read-only detail views swapped into "uccTypes" by OnSelectNode when a group, scheme or
		/// level node is clicked.
		/// </summary>
		private const string PAGE_VIEW_GROUP						= "ManageApprovalGroupSwap.ascx";
		private const string PAGE_VIEW_SCHEME						= "ManageApprovalSchemeSwap.ascx";
		private const string PAGE_VIEW_LEVEL						= "ManageApprovalLevelSwap.ascx";

		/// <summary>
		/// Modal editor pages opened by OpenApprovalPopup under PagePath, one for each record type.
		/// </summary>
		private const string GROUP_PAGE								= "ManageApprovalGroup.aspx";
		private const string SCHEME_PAGE							= "ManageApprovalScheme.aspx";
		private const string LEVEL_PAGE								= "ManageApprovalLevel.aspx";

		/// <summary>
		/// Keys of values kept in applet state between requests. CleanUpStateSettings clears every
		/// one of them.
		/// </summary>
		private const string STATE_CURRENT_PAGE						= "CurrentPage";
		private const string STATE_ACTION							= "Action";
		private const string STATE_SELECTED_NODE_ID					= "SelectedNodeId";
		/// <summary>
		/// Holds the APPROVAL_NODE of the tree node whose menu was used. OnCloseWindow reads it to
		/// know where to add or refresh nodes after the editor closes.
		/// </summary>
		private const string STATE_SELECTED_NODE_INFO				= "SelectedNodeInfo";
		/// <summary>
		/// Set by OpenApprovalPopup to the key of the record that owns the edited one: the group
		/// key for a scheme, the scheme key for a level. Saves, duplicate checks and the level
		/// picker are scoped by it.
		/// </summary>
		private const string STATE_PARENT_ID						= "ParentId";
		private const string STATE_GRID_PARENT_NODE_ID				= "GridParentNodeID";
		private const string STATE_SOURCE_ID						= "SourceId";
		/// <summary>
		/// Node id last clicked in the tree. OnCloseWindow and both option handlers reset it to
		/// NullDefault.StringDefault, and InitialLoad(controlName) parses it to make the role grid
		/// read-only on level views.
		/// </summary>
		private const string STATE_SELECTED_NODE_NAME				= "SelectedNodeName";
		private const string STATE_CHILD_ID							= "ChildId";
		private const string STATE_SELECTED_NODE_TYPE				= "SelectedNodeType";
		/// <summary>
		/// DataTable of the edited level's roles, built by LoadApprovalRoleGrid. The role popup and
		/// delete handlers mark its rows ADD or DELETE, and saving the level reads it back.
		/// </summary>
		private const string STATE_APPROVAL_ROLES					= "ApprovalRoles";
		/// <summary>
		/// Priority order of a scheme as it was when its editor opened. OnLoadApprovalSchemePopup
		/// sets it on update and clears it before each open.
		/// </summary>
		private const string STATE_ORIG_SCHEME_ORDER				= "OriginalSchemeOrderValue";
		/// <summary>
		/// Node id to select once the tree has re-expanded its parent.
		/// RefreshTreeAndMaintainSelection stores it, and OnExpandNode selects it and then clears
		/// it.
		/// </summary>
		private const string STATE_PENDING_NODE_SEL_ID				= "PendingNodeSelection";

        /// <summary>
        /// Member names equal the APPROVAL_GROUP, APPROVAL_SCHEME and APPROVAL_LEVEL constants. The
        /// popup openers store a member of this enum, and InitialLoad compares its string form with
        /// those constants.
        /// </summary>
        private enum CURRENT_PAGE
        {
            ApprovalSetup,
            ApprovalGroup,
            ApprovalScheme,
            ApprovalLevel
        }

        /// <summary>
        /// Status kept in the gcStatus column of each role row. NONE marks a row loaded from the
        /// saved level, ADD marks a role picked since then, and DELETE marks a saved role to remove
        /// when the level is updated.
        /// </summary>
        public enum ApprovalRoleMode
        {
             NONE
            ,DELETE
            ,ADD
        }
        #endregion

        #region ResultCodesApplet
        /// <summary>
        /// Codes given to Results raised by this applet. CheckFailure turns several of the
        /// DUPLICATE and INVALID codes into validation messages on the matching edit box.
        /// </summary>
        public struct ResultCodesApplet
		{
			public const long DUPLICATECode								= 1;
			public const long FAILOperation								= 2;
			public const long NORefresh									= 3;
			public const long NOParentId								= 4;
			public const long NOGridState								= 5;
			public const long NOComponent								= 6;
			public const long DUPLICATEGroup							= 7;
			public const long DUPLICATEScheme							= 8;
			public const long DUPLICATELevel							= 9;	
			public const long DUPLICATESchemeOrder						= 10;
			public const long DUPLICATESetupName						= 11;
			public const long UnHandledException						= 12;
			public const long INVALIDBypassAmount						= 13;
            public const long DUPLICATEApproveUpTo                      = 14;		
		};
        #endregion

        #region Structures
        /// <summary>
        /// The first underscore-separated part of every node id is parsed by name into this enum,
        /// so each member name must match the prefix used when ids are built.
        /// </summary>
        public enum APPROVAL_NODE_TYPE
        {
            Setup,
            Group,
            Scheme,
            Level
        }

        /// <summary>
        /// Parsed form of a tree node id. NodeKey is the record's own key and ParentKey is its
        /// owner's key, both kept as strings. ParentNodeId is the id of the parent tree node
        /// rebuilt from the id's trailing ancestry.
        /// </summary>
        public struct APPROVAL_NODE
        {
            public APPROVAL_NODE_TYPE NodeType;
            public string ParentKey;
            public string NodeKey;
            public string NodeId;
            public string ParentNodeId;
            public string NodeText;
        }
        #endregion
        
        /// <summary>
        /// Last node parsed by a handler during the current request. OnContextMenuClick,
        /// OnSelectNode and OnExpandNode fill it before the popup, view and child loaders read it.
        /// </summary>
        public APPROVAL_NODE _SelectedNode;

        /// <summary>
        /// Session key for the control that opened a popup. It includes the instance id, so two
        /// open instances of this applet do not overwrite each other's entry.
        /// </summary>
        protected string SessionPopupSource
        {
            get { return VContext.InstanceId + "_SOURCE"; }
        }
        
        protected override string PageUrl
        {
            get { return PagePath + "/" + ADVANCED_APPROVAL_PAGE; }
        }

        /// <summary>
        /// Creates one component of each approval type for the current user and registers it under
        /// its alias. The rest of the class reaches these same instances through CompList.GetByID,
        /// so the editors, the save path and the tree loaders all share them.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            result = base.SetDefaultValues();
            
            if (result.IsSuccess)
            {
                IApprovalGroup approvalGroup                                        = ServerApplication.NewComponent<IApprovalGroup>(CurrentUser);
                IApprovalGroupCollection approvalGroups                             = ServerApplication.NewComponent<IApprovalGroupCollection>(CurrentUser);
                IApprovalScheme approvalScheme                                      = ServerApplication.NewComponent<IApprovalScheme>(CurrentUser);
                IApprovalSchemeCollection approvalSchemes                           = ServerApplication.NewComponent<IApprovalSchemeCollection>(CurrentUser);
                IApprovalLevel approvalLevel                                        = ServerApplication.NewComponent<IApprovalLevel>(CurrentUser);
                IApprovalLevelCollection approvalLevels                             = ServerApplication.NewComponent<IApprovalLevelCollection>(CurrentUser);
                IApprovalLevelRole approvalLevelRole				                = ServerApplication.NewComponent<IApprovalLevelRole>(CurrentUser);
                IApprovalLevelRoleCollection approvalLevelRoles	                    = ServerApplication.NewComponent<IApprovalLevelRoleCollection>(CurrentUser);

                AddToComplist(approvalGroup, APPROVAL_GROUP);
                AddToComplist(approvalGroups, APPROVAL_GROUPS);
                AddToComplist(approvalScheme, APPROVAL_SCHEME);
                AddToComplist(approvalSchemes, APPROVAL_SCHEMES);
                AddToComplist(approvalLevel, APPROVAL_LEVEL);
                AddToComplist(approvalLevels, APPROVAL_LEVELS);
                AddToComplist(approvalLevelRole, APPROVAL_LEVEL_ROLE);
                AddToComplist(approvalLevelRoles, APPROVAL_LEVEL_ROLES);
            }

			return result;
        }

        /// <summary>
        /// Runs the base clean-up first, then removes each state value this applet stores.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            this.ClearStateValue(STATE_CURRENT_PAGE);
            this.ClearStateValue(STATE_ACTION);
            this.ClearStateValue(STATE_SELECTED_NODE_ID);
            this.ClearStateValue(STATE_SELECTED_NODE_INFO);
            this.ClearStateValue(STATE_PARENT_ID);
            this.ClearStateValue(STATE_GRID_PARENT_NODE_ID);
            this.ClearStateValue(STATE_SOURCE_ID);
            this.ClearStateValue(STATE_SELECTED_NODE_NAME);
            this.ClearStateValue(STATE_CHILD_ID);
            this.ClearStateValue(STATE_SELECTED_NODE_TYPE);
            this.ClearStateValue(STATE_APPROVAL_ROLES);
			this.ClearStateValue(STATE_ORIG_SCHEME_ORDER);
            this.ClearStateValue(STATE_PENDING_NODE_SEL_ID);
        }
        
        /// <summary>
        /// Marks the main setup page as current before showing it, so InitialLoad follows none of
        /// the editor branches for this view.
        /// </summary>
        public override Result InitView()
        {
            Result result = Result.Success;

            this.SaveStateValue(STATE_CURRENT_PAGE, ADVANCED_APPROVAL_PAGE);

            if (result.IsSuccess)
            {
                result += SetViewPage(PageUrl);
            }

            return result;
        }

        /// <summary>
        /// The tree is prepared on every initial load. If the current page is one of the modal
        /// editors, that editor's controls are then also set up according to the stored action.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result = base.InitialLoad();

            if (result.IsSuccess)
            {
                result += SetViewTabTitle("Approval Setup");
            }

            if (result.IsSuccess)
            {
                Tree tree = (Tree)FindControl(APPROVAL_TREE_ID);

                if (tree != null)
                {
                    // "NODEAPPROVALSETUP" contains no underscore, so ParseNode leaves a default
                    // APPROVAL_NODE. Its NodeType is Setup, the first enum member, and its NodeKey
                    // is null. GetCountNumber then adds no where clause and counts every approval
                    // group, so the first child of the root shows as expandable only when at least
                    // one group exists.
                    if (CheckforChildren("NODEAPPROVALSETUP").IsSuccess)
                    {
                        tree.RootNode.Children[0].MightHaveChildren = true;

                        result += Page.AddCommand(new CmdTreeExpandNode(APPROVAL_TREE_ID, tree.RootNode.Children[0].NodeId));
                    }
                }

                // The popup openers store the CURRENT_PAGE member before opening an editor, so the
                // editor page's own load lands in the matching render method.
                object currentPage = this.GetStateValue(STATE_CURRENT_PAGE);                
                if (currentPage != null)
                {
                    string page = Converter.CastToString(currentPage);
                    if (page.Equals(APPROVAL_GROUP))
                    {
                        result += RenderApprovalGroupPage();
                    }
                    else if (page.Equals(APPROVAL_SCHEME))
                    {
                        result += RenderApprovalSchemePage();
                    }
                    else if (page.Equals(APPROVAL_LEVEL))
                    {
                        result += RenderApprovalLevelPage();

                        if (result.IsSuccess)
						{
                            // For an add, RenderApprovalLevelPage already loaded the option
                            // controls. For an update they are loaded here. The comparison is
                            // case-sensitive, against the exact text OnLoadApprovalLevelPopup
                            // stores.
                            object pageAction = this.GetStateValue(STATE_ACTION);
                            if (pageAction != null)
                            {
                                string action = Converter.CastToString(pageAction);
                                if (action.Equals("UpdateApprovalLevel"))
								{
									result += LoadApprovalLevelControls();
								}
							}
						}
					}
				}                
			}

            return result;
        }

        /// <summary>
        /// Runs when a named control loads. If the node id last clicked in the tree parses as a
        /// level, the approval role grid is made read-only, so the level detail view cannot add,
        /// edit or delete roles.
        /// </summary>
        protected override Result InitialLoad(string controlName)
        {
            Result result = Result.Success;

            if (controlName != null)
            {
                string actionNodeId = Converter.CastToString(this.GetStateValue(STATE_SELECTED_NODE_NAME));
                result += ParseNode(actionNodeId, ref _SelectedNode);

                if (result.IsSuccess)
                {
                    switch (_SelectedNode.NodeType)
                    {
                        case APPROVAL_NODE_TYPE.Level:
                            {
                                result += DisableGrid("gridApprovalRoles", false);
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the formula editor for the edit box that raised the event. The box id goes into
        /// the session for the close handler. The box id also chooses the owning moniker and the
        /// event name that the editor lists formulas for.
        /// </summary>
        public Result OnFormulaPopup()
        {
            Result result = Result.Success;
            string formulaMoniker = NullDefault.StringDefault;
            string sourceId = NullDefault.StringDefault;

            if (VContext != null)
            {
                VContext.Session[SessionPopupSource] = VContext.SourceID;
                sourceId = VContext.SourceID;
            }

            string eventName = NullDefault.StringDefault;

            if (sourceId != null)
            {
                result += GetEventName(sourceId, out eventName);

                // Substring tests on the raw source id: scheme-selection gives the group moniker,
                // the two option formulas give the level moniker, and any other box gives the
                // scheme moniker. With no VContext, sourceId keeps its default and the moniker
                // stays unset.
                if (sourceId.Contains("ebApprovalSchemeFormula"))
                {
                    formulaMoniker = APPROVAL_GROUP_MONIKER;
                }
                else if (sourceId.Contains("ebApprovalOptionFormula"))
                {
                    formulaMoniker = APPROVAL_LEVEL_MONIKER;
                }
                else if (sourceId.Contains("ebRejectionOptionFormula"))
                {
                    formulaMoniker = APPROVAL_LEVEL_MONIKER;
                }
                else
                {
                    formulaMoniker = APPROVAL_SCHEME_MONIKER;
                }
            }

            // Zero sizes are passed as the last three arguments. OnFormulaPopupClosed receives the
            // editor's selection.
            result += CallChildApplet(FORMULA_EDITOR_POPUP_MONIKER, OnFormulaPopupClosed, formulaMoniker, eventName, "Formula Popup", 0, 0, 0);
    
			return result;
        }

        /// <summary>
        /// Callback from the formula editor. It reads and removes the remembered source box, takes
        /// the key of the selected formula, stores it on the owning component through
        /// SetFormulaKey, and shows the formula's display name in that box.
        /// </summary>
        public Result OnFormulaPopupClosed(params object[] selectedRecord)
        {
            Result result                                                       = Result.Success;
            string control                                                      = NullDefault.StringDefault;
            
            if (VContext.Session[SessionPopupSource] != null)
            {
                control = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
            }

            if (selectedRecord != null)
            {
                if (selectedRecord.Length > 0)
                {
                    GridState gsResult                                          = (GridState)selectedRecord[0];

                    if (gsResult != null)
                    {
                        int formulaKey                                          = Converter.CastToInt(gsResult.SelectedKey);

                        // Keys of 1 or less are rejected here, the same test ValidateFormula uses.
                        // A selection whose key is 1 therefore counts as no formula chosen.
                        if (formulaKey > 1)
                        {
                            result += SetFormulaKey(control, formulaKey);

                            if (result.IsSuccess)
                            {
                                // The displayed name comes from the "dispName" cell of the first
                                // selected row. The stored key comes from the grid's SelectedKey.
                                result += SetControlValue(GetDecoratedName(control), Converter.CastToString(gsResult.SelectedRows[0].Cells["dispName"].Value));
                            }
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("OnFormulaPopupClosedUnabletoGetFormulaKey"));
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("OnFormulaPopupClosedUnabletoGetRecords"));
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("OnFormulaPopupClosedUnabletoGetRecords"));
            }

            return result;
        }

        /// <summary>
        /// Opens the level picker limited to the scheme held in STATE_PARENT_ID. The clicked
        /// control id is saved so the close handler knows whether the approval option or the
        /// rejection option asked. With no parent id, nothing opens.
        /// </summary>
        public Result OnApprovalLevelPopupClick()
        {
            Result result                                                       = Result.Success;
            string approvalSchemeKey                                            = NullDefault.StringDefault;
            
            object parentId                                                     = this.GetStateValue(STATE_PARENT_ID);
            if (parentId != null)
            {
                approvalSchemeKey                                               = Converter.CastToString(parentId);
                this.SaveStateValue(STATE_SOURCE_ID, VContext.SourceID);

                result += CallChildApplet(APPROVAL_LEVEL_POPUP_MONIKER, OnApprovalLevelPopupClosed, approvalSchemeKey);
            }

			return result;
		}
        
        /// <summary>
        /// Writes the chosen level's key onto the shared level component. The key goes to
        /// ApprovalOptionSpecific or RejectionOptionSpecific according to which name box opened the
        /// picker, and both the hidden key box and the name box are filled. If gridRow is empty or
        /// not a GridState, the handler returns success without changing anything.
        /// </summary>
        public Result OnApprovalLevelPopupClosed(params object[] gridRow)
        {
            Result result                                                       = Result.Success;
            
            if (gridRow != null && gridRow.Length > 0 && gridRow[0] is GridState)
            {
                GridState gridState                                             = (GridState)gridRow[0];

                if (gridState != null)
                {
                    IApprovalLevel approvalLevel                                = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);

                    if (approvalLevel != null)
                    {
                        object destination                                      = this.GetStateValue(STATE_SOURCE_ID);
                        if (destination != null)
                        {
                            string srcValue                                     = Converter.CastToString(destination);
                            // Only the first selected row is used, so a multi-row selection still
                            // sets a single level.
                            GridState.GridRow selectedRow                       = gridState.SelectedRows[0];
                            if (selectedRow != null)
                            {
                                object approvalLevelKey                         = selectedRow.Cells["ApprovalLevel.ApprovalLevelKey"].Value;

                                // Compared against the decorated name, since the saved source id
                                // is the full control id. A source matching neither box leaves the
                                // component unchanged.
                                if (srcValue.Equals(GetDecoratedName("ebApprovalOptionValueName")))
                                {
                                    approvalLevel.ApprovalOptionSpecific.ApprovalLevelKey         = Converter.CastToInt(approvalLevelKey);
                                    result += SetControlValue(GetDecoratedName("ebApprovalOptionValue"), Converter.CastToString(selectedRow.Cells["ApprovalLevel.ApprovalLevelKey"].Value));
                                    result += SetControlValue(GetDecoratedName("ebApprovalOptionValueName"), Converter.CastToString(selectedRow.Cells["ApprovalLevel.ApprovalLevelName"].Value));
                                }
                                else if (srcValue.Equals(GetDecoratedName("ebRejectionOptionValueName")))
                                {
                                    approvalLevel.RejectionOptionSpecific.ApprovalLevelKey      = Converter.CastToInt(approvalLevelKey);
                                    result += SetControlValue(GetDecoratedName("ebRejectionOptionValue"), Converter.CastToString(selectedRow.Cells["ApprovalLevel.ApprovalLevelKey"].Value));
                                    result += SetControlValue(GetDecoratedName("ebRejectionOptionValueName"), Converter.CastToString(selectedRow.Cells["ApprovalLevel.ApprovalLevelName"].Value));
                                }
                            }
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("OnOnApprovalLevelPopupClosedUnabletoFindSourceID"));
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnOnApprovalLevelPopupClosedUnabletoLoadObj"));
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOGridState, ResultSeverity.Error, LoadLocalString("OnOnApprovalLevelPopupClosedUnabletoGetGridState"));
                }
            }

			return result;
		}

        /// <summary>
        /// Looks up a level by name within the scheme held in STATE_PARENT_ID and returns its key.
        /// When the level is not found or the load fails, a validation message is put on the source
        /// box and the key is set to 1, the value the rest of the class treats as none.
        /// </summary>
        private Result ValidateApprovalLevel(string sourceId, string approvalLevelName, out int approvalLevelKey)
		{
			Result result                                                       = Result.Success;
			int schemeKeyValue                                                  = NullDefault.IntDefault;
			object parentId                                                     = this.GetStateValue(STATE_PARENT_ID);

				// Without a stored parent id the lookup is scoped to scheme key 1.
				schemeKeyValue                                                  = 1;
				if (parentId != null)
				{
					schemeKeyValue                                              = Converter.CastToInt(parentId);
				}

				IApprovalLevel applLevel                                        = NewComponent<IApprovalLevel>(CurrentUser);
				result += applLevel.Load(x => x.ApprovalScheme.ApprovalSchemeKey == schemeKeyValue
											  && x.ApprovalLevelName == approvalLevelName);
                                              
				if (result.IsSuccess)
				{
                    // A load that finds no row still counts as success here, so IsNoDataFound is
                    // checked inside the success branch.
                    if (result.IsNoDataFound)
                    {
                        result += base.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(sourceId), LoadLocalString("InvalidApprovalLevel")));
                        approvalLevelKey                                        = 1;
                    }
                    else
                    { 
					    approvalLevelKey                                        = applLevel.ApprovalLevelKey;
                    }
				}
                else
                {
                    result += base.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(sourceId), LoadLocalString("InvalidApprovalLevel")));
                    approvalLevelKey                                            = 1;
                }

			return result;
		}

        /// <summary>
        /// Handles typing in a specific-level name box. A blank name sets the option's level key to
        /// 1 without any lookup. Otherwise the name is resolved through ValidateApprovalLevel. The
        /// key is written to the approval or rejection specific level, depending on which box
        /// changed.
        /// </summary>
        public Result OnValueModeTextChange()
		{
			Result result                                                       = Result.Success;

			string sourceId                                                     = VContext.SourceID;
			string approvalLevelName                                            = NullDefault.StringDefault;
			int approvalLevelKey                                                = NullDefault.IntDefault;

			approvalLevelName                                                   = Converter.CastToString(GetControlValue(GetDecoratedName(sourceId)));
			if (approvalLevelName == NullDefault.StringDefault)
			{
				approvalLevelKey                                                = 1;
			}
			else
			{
				result += ValidateApprovalLevel(sourceId, approvalLevelName, out approvalLevelKey);
			}

			if (result.IsSuccess)
			{
				IApprovalLevel approvalLevel                                    = CompList.GetByID(APPROVAL_LEVEL) as IApprovalLevel;
				if (approvalLevel != null)
				{
					// Same source-id dispatch as OnApprovalLevelPopupClosed, so typing a name and
					// picking from the popup update the same field.
					if (sourceId.Equals(GetDecoratedName("ebApprovalOptionValueName")))
					{
						approvalLevel.ApprovalOptionSpecific.ApprovalLevelKey   = approvalLevelKey;
					}
					else if (sourceId.Equals(GetDecoratedName("ebRejectionOptionValueName")))
					{
						approvalLevel.RejectionOptionSpecific.ApprovalLevelKey  = approvalLevelKey;
					}
				}
				else
				{
					result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnValueModeTextChangeUnabletoLoadObj"));
				}
			}

			return result;
		}



        /// <summary>
        /// Entry point for formula boxes that may be left empty. A blank name is not validated and
        /// stores key 1.
        /// </summary>
        public Result OnFormulaModeTextChangeAllowBlanks()
        {
            return OnFormulaModeTextChange(true);
        }

        /// <summary>
        /// Entry point for formula boxes that must name a formula. Blank text goes to
        /// ValidateFormula, which is expected to mark the box invalid.
        /// </summary>
        public Result OnFormulaModeTextChangeNoBlanks()
        {
            return OnFormulaModeTextChange(false);
        }

        /// <summary>
        /// Validates the typed formula name against the event that matches the source box, then
        /// stores the key on the owning component. If validation fails or is skipped, the stored
        /// key stays 1.
        /// </summary>
        private Result OnFormulaModeTextChange(bool allowBlankFormulaName)
		{
			Result result                                                       = Result.Success;
			
			string sourceId                                                     = VContext.SourceID;
			// Starts at 1, so a skipped or failed validation still writes key 1 through
			// SetFormulaKey.
			int handlerKey                                                      = 1;

			string handlerDisplayName                                           = NullDefault.StringDefault;
			string formulaNameToValidate                                        = NullDefault.StringDefault;
			string eventNameCondition                                           = NullDefault.StringDefault;
			
			formulaNameToValidate                                               = Converter.CastToString(GetControlValue(GetDecoratedName(sourceId)));
			result                                                             += GetEventName(sourceId, out eventNameCondition);
			
			if (result.IsSuccess )
            {
                // Validation is skipped only when blanks are allowed and the text is blank. For
                // example, allowBlankFormulaName true with "  " skips it, and
                // allowBlankFormulaName false with "  " still validates.
                if (!allowBlankFormulaName || !StringExtensions.IsNullOrWhitespace(formulaNameToValidate))
                {
                    result += ValidateFormula(sourceId, eventNameCondition, formulaNameToValidate, ref handlerKey, ref handlerDisplayName);
                } 
            	
				if (result.IsSuccess)
				{
					result += SetFormulaKey(sourceId, handlerKey);
				}				
			}

			return result;
		}
        
        /// <summary>
        /// Maps a formula box to the event name its formulas are listed under. The comparison is
        /// exact, against decorated control names. An unknown box leaves eventName at
        /// NullDefault.StringDefault and still returns success.
        /// </summary>
        private Result GetEventName(string sourceId, out string eventName)
        {
            Result result                                                       = Result.Success;
            eventName                                                           = NullDefault.StringDefault;

            if (sourceId.Equals(GetDecoratedName("ebApprovalOptionFormula")))
            {
                eventName                                                       = "NextLevelFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebRejectionOptionFormula")))
            {
                eventName                                                       = "PreviousLevelFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebInitialApprovalLevelFormula")))
            {
                eventName                                                       = "InitialLevelFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebEarlyRejectionFormula")))
            {
                eventName                                                       = "EarlyRejectionFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebEarlyFinalApprovalFormula")))
            {
                eventName                                                       = "EarlyFinalApprovalFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebPostFinalApprovalFormula")))
            {
                eventName                                                       = "PostFinalApprovalFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebPostRejectionFormula")))
            {
                eventName                                                       = "PostRejectionFormula";
            }
            else if (sourceId.Equals(GetDecoratedName("ebApprovalSchemeFormula")))
            {
                eventName                                                       = "SchemeSelectionFormula";
            }

            return result;
        }

        /// <summary>
        /// Chooses the owning moniker from the source box and asks AppletUtilities to resolve the
        /// formula name. handlerKey and handlerDisplayName change only when the resolved key is
        /// above 1. A key of 1 or less adds an "InvalidFormula" message to the box but does not
        /// itself add a failed Result.
        /// </summary>
        public Result ValidateFormula(string sourceId, string eventNameCondition, string formulaNameToValidate, 
                                                                                 ref int handlerKey, 
                                                                                ref string handlerDisplayName)
        {
            Result result                                                       = Result.Success;
			int intHandlerKey                                                   = NullDefault.IntDefault;
			string strHandlerDisplayName                                        = NullDefault.StringDefault;
            AppletUtilities applUtilities                                       = new AppletUtilities();

			// Defaults to the level moniker, so a box matching none of the names below is
			// validated against level events.
			string eventHandlerMoniker                                          = APPROVAL_LEVEL_MONIKER;
			
			if (sourceId.Equals(GetDecoratedName("ebRejectionOptionFormula")) 
                ||
                sourceId.Equals(GetDecoratedName("ebApprovalOptionFormula")))
			{
				eventHandlerMoniker                                             = APPROVAL_LEVEL_MONIKER;
			}
			else if (sourceId.Equals(GetDecoratedName("ebInitialApprovalLevelFormula")) 
				|| 
				sourceId.Equals(GetDecoratedName("ebEarlyRejectionFormula"))
				||
				sourceId.Equals(GetDecoratedName("ebEarlyFinalApprovalFormula"))
				||
				sourceId.Equals(GetDecoratedName("ebPostFinalApprovalFormula"))
				||
				sourceId.Equals(GetDecoratedName("ebPostRejectionFormula")))
			{
				eventHandlerMoniker                                             = APPROVAL_SCHEME_MONIKER;
			}
            else if (sourceId.Equals(GetDecoratedName("ebApprovalSchemeFormula")))
            {
                eventHandlerMoniker                                             = APPROVAL_GROUP_MONIKER;
            }
			
			result += applUtilities.ValidateFormula(CurrentUser, eventHandlerMoniker, eventNameCondition, formulaNameToValidate, out intHandlerKey, out strHandlerDisplayName);

			if (result.IsSuccess)
			{
				if (intHandlerKey > 1)
				{
					handlerKey                                                  = intHandlerKey;
					handlerDisplayName                                          = strHandlerDisplayName;
                }
				else
				{
					result += base.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(sourceId), LoadLocalString("InvalidFormula")));
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnFormulaChangeCouldnotValidateFormulaName"));
			}

			return result;
        }

        /// <summary>
        /// Dispatches a tree context menu. The menu text arrives as the rule parameter set in
        /// AddContextMenu, and the node comes from the tree's action node. The parsed node is saved
        /// to state so OnCloseWindow can update the tree after the editor closes.
        /// </summary>
        public Result OnContextMenuClick(params object[] menuText)
		{
			Result result                                                       = Result.Success;
			string menuOptionClicked                                            = NullDefault.StringDefault;
            
            // With no parameter the text stays at its default and no branch matches, so the
            // handler only records the node.
            if (menuText.Length > 0)
            {
                menuOptionClicked                                               = Converter.CastToString(menuText[0]).Trim();
            }

            TreeSelectionState tsTreeState                                      = (TreeSelectionState)GetControlValue(APPROVAL_TREE_ID);

			if (tsTreeState != null)
			{
				result += ParseNode(tsTreeState.ActionNodeId, ref _SelectedNode);

                // Saved before the parse result is checked, so a failed parse still overwrites the
                // previously stored node info.
                this.SaveStateValue(STATE_SELECTED_NODE_INFO, _SelectedNode);

				if (result.IsSuccess)
				{
					if (menuOptionClicked.Equals(CREATE_GROUP_CONTEXT_MENU) || menuOptionClicked.Equals(OPEN_GROUP_CONTEXT_MENU))
					{
						result += OnLoadApprovalGroupPopup();
					}
					else if (menuOptionClicked.Equals(OPEN_SCHEME_CONTEXT_MENU) || menuOptionClicked.Equals(CREATE_SCHEME_CONTEXT_MENU))
					{
						result += OnLoadApprovalSchemePopup();
					}
					else if (menuOptionClicked.Equals(OPEN_LEVEL_CONTEXT_MENU) || menuOptionClicked.Equals(CREATE_LEVEL_CONTEXT_MENU))
					{
						result += OnLoadApprovalLevelPopup();
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Runs after an editor closes. It blanks the detail view, then reloads the edited
        /// component using the stored action and updates the tree. An add inserts the new node and
        /// reselects it, and an update re-expands the parent so the renamed node is reselected.
        /// STATE_ACTION is cleared at the end on every path.
        /// </summary>
        public Result OnCloseWindow()
        {
            Result result                                                       = Result.Success;

            // Resets the clicked-node id so a later InitialLoad(controlName) does not treat the
            // view as a level view.
            this.SaveStateValue(STATE_SELECTED_NODE_NAME, NullDefault.StringDefault);

            result += SwapView("uccTypes", PagePath + "/" + BLANK_PAGE);

            if (result.IsSuccess)
            {
                object selectedNode = this.GetStateValue(STATE_SELECTED_NODE_INFO);
                
                if (selectedNode != null)
                {
                    APPROVAL_NODE nodeInfo                 = (APPROVAL_NODE)selectedNode;

                    object pageAction                      = this.GetStateValue(STATE_ACTION);
                    if (pageAction != null)
                    {
                        string action                      = Converter.CastToString(pageAction).Trim().ToUpper();

                        // Both the "ADD" and "UPDATE" actions reload the component so the tree
                        // gets the stored name and key. Only an add builds a new node, under the
                        // node the menu was opened on.
                        if (action.Equals("UPDATEAPPROVALGROUP") ||
                            action.Equals("ADDAPPROVALGROUP"))
                        {
                            IApprovalGroup approvalGroup = (IApprovalGroup)CompList.GetByID(APPROVAL_GROUP);
                            if (approvalGroup != null)
                            {
                                result += approvalGroup.Load();

                                if (result.IsSuccess)
                                {
                                    if (action.Equals("ADDAPPROVALGROUP"))
                                    {
                                        APPROVAL_NODE groupInfo;
                                        AddApprovalGroupNode(approvalGroup, out groupInfo);
                                        result += RefreshTreeAndMaintainSelection(groupInfo);
                                    }
                                    else
                                    {
                                        result += RefreshTreeAndMaintainSelection(nodeInfo);
                                    }
                                }
                            }
                            else
                            {
                                result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnCloseWindowUnabletoLoadObj"));
                            }
                        }
                        else if (action.Equals("UPDATEAPPROVALSCHEME") || 
                                 action.Equals("ADDAPPROVALSCHEME"))
                        {
                            IApprovalScheme approvalScheme = (IApprovalScheme)CompList.GetByID(APPROVAL_SCHEME);
                            if (approvalScheme != null)
                            {
                                result += approvalScheme.Load();

                                if (result.IsSuccess)
                                {
                                    if (action.Equals("ADDAPPROVALSCHEME"))
                                    {
                                        APPROVAL_NODE schemeInfo;
                                        // nodeInfo is the group node whose menu created the
                                        // scheme. Its id supplies the ancestry for the new
                                        // scheme's id.
                                        AddApprovalSchemeNode(approvalScheme, nodeInfo.NodeId, out schemeInfo);
                                        result += RefreshTreeAndMaintainSelection(schemeInfo);
                                    }
                                    else
                                    {
                                        result += RefreshTreeAndMaintainSelection(nodeInfo);
                                    }
                                }
                            }
                            else
                            {
                                result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnCloseWindowUnabletoLoadObj"));
                            }
                        }
                        else if (action.Equals("UPDATEAPPROVALLEVEL") || 
                                 action.Equals("ADDAPPROVALLEVEL"))
                        {
                            IApprovalLevel approvalLevel = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
                            if (approvalLevel != null)
                            {
                                result += approvalLevel.Load();

                                if (result.IsSuccess)
                                {
                                    if (action.Equals("ADDAPPROVALLEVEL"))
                                    {
                                        APPROVAL_NODE levelInfo;
                                        AddApprovalLevelNode(approvalLevel, nodeInfo.NodeId, out levelInfo);
                                        result += RefreshTreeAndMaintainSelection(levelInfo);
                                    }
                                    else
                                    {
                                        result += RefreshTreeAndMaintainSelection(nodeInfo);
                                    }
                                }
                            }
                            else
                            {
                                result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnCloseWindowUnabletoLoadObj"));
                            }
                        }
                        else
                        {
                            // An action that names none of the three record types just refreshes
                            // around the stored node.
                            result += RefreshTree(nodeInfo);
                        }
                    }


                }
                else
                {
                    // With no stored node info, the root setup node is reset instead.
                    result += Page.AddCommand(new CmdResetNode(APPROVAL_TREE_ID, ADVANCED_APPROVAL_SETUP_NODE_ID));
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NORefresh, ResultSeverity.Error, LoadLocalString("OnCloseWindowUnabletoSwapView"));
            }

            this.ClearStateValue(STATE_ACTION);

            return result;
        }

        /// <summary>
        /// Loads the component registered under complistId by primary key. When swapPage is given,
        /// that page is shown in "uccTypes". Passing null loads the record only, which lets a
        /// parent record be in place before a child view is shown.
        /// </summary>
        private Result LoadSetupView(string complistId, int key, string swapPage)
        {
            Result result = Result.Success;

            IComponent comp                                                     = CompList.GetByID(complistId);
            comp.PrimaryKey                                                     = key;
            result                                                             += comp.LoadByKey();

            if (result.IsSuccess)
            {
                if (!StringExtensions.IsNullOrWhitespace(swapPage))
                {
                    result                                                     += SwapView("uccTypes", PagePath + "/" + swapPage);
                }
            }

            return result;
        }

        /// <summary>
        /// Shows the read-only detail view for the clicked node. The node id, parent key and type
        /// go into state, then the matching component chain is loaded: group alone; group then
        /// scheme; or scheme then level with its options and role grid.
        /// </summary>
        public Result OnSelectNode()
        {
            Result result                                                       = Result.Success;
            string actionNodeId                                                 = NullDefault.StringDefault;

            TreeSelectionState tsTreeState                                      = (TreeSelectionState)GetControlValueContaining(APPROVAL_TREE_ID);

            if (tsTreeState != null)
            {
                actionNodeId                                                    = tsTreeState.ActionNodeId;
            }
            else
            {
                result += new Result(this, 21, ResultSeverity.Error, LoadLocalString("OnClickNodeUnabletoGetTreeState"));
            }

            if (result.IsSuccess)
            {
                this.SaveStateValue(STATE_SELECTED_NODE_NAME, actionNodeId);
                result += ParseNode(actionNodeId, ref _SelectedNode);

                if (result.IsSuccess)
                {
                    this.SaveStateValue(STATE_GRID_PARENT_NODE_ID, _SelectedNode.ParentKey);
                    this.SaveStateValue(STATE_SELECTED_NODE_TYPE, _SelectedNode.NodeType.ToString());
                    int key                                                     = Converter.CastToInt(_SelectedNode.NodeKey);
                    int parentKey                                               = Converter.CastToInt(_SelectedNode.ParentKey);
                    
                    switch (_SelectedNode.NodeType)
                    {
                        case APPROVAL_NODE_TYPE.Group:
                            result += LoadSetupView(APPROVAL_GROUP, key, PAGE_VIEW_GROUP);
                            break;
                        case APPROVAL_NODE_TYPE.Scheme:
                            // The owning group is loaded into its shared component, with no view
                            // swap, before the scheme view is shown.
                            result += LoadSetupView(APPROVAL_GROUP, parentKey, null);
                            result += LoadSetupView(APPROVAL_SCHEME, key, PAGE_VIEW_SCHEME);
                            break;
                        case APPROVAL_NODE_TYPE.Level:
                            // Each step of the level chain stops the chain on failure, so the role
                            // grid and the control disabling run only after the scheme, the level
                            // and its option views have loaded.
                            result                                             += LoadSetupView(APPROVAL_SCHEME, parentKey, null);

                            if (!result.IsSuccess) { break; }
                            
                            result                                             += LoadSetupView(APPROVAL_LEVEL, key, PAGE_VIEW_LEVEL);

                            if (!result.IsSuccess) { break; }
                            
                            result                                             += LoadApprovalLevelControls();

                            if (result.IsSuccess)
                            {
                                result                                         += LoadApprovalRoleGrid();
                            }

                            if (!result.IsSuccess) { break; }

                            // The level view is made read-only after the option controls and role
                            // grid are filled, since those steps set values on the same controls.
                            DisableApprovalLevelViewControls();
                            break;
                        default:
                            result += SwapView("uccTypes", PagePath + "/" + BLANK_PAGE);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Disables each entry in the current control values that is not a server Control object.
        /// The first failure ends the loop, and the Result is not returned to the caller.
        /// </summary>
        private void DisableApprovalLevelViewControls()
        {
            Result result           = Result.Success;
            IDictionaryEnumerator ie= VContext.ControlValues.GetEnumerator();

            if (ie != null)
            {
                while (ie.MoveNext())
                {
                    if (!(ie.Value is System.Web.UI.Control))
                    {
                        result += EnableControl(ie.Key.ToString(), false);

                        if (result.HasFailed)
                        {
                            return;
                        }
                    }
                }
            }
         }

        /// <summary>
        /// Loads the children of the expanded node. If RefreshTreeAndMaintainSelection left a node
        /// id pending, that node is then selected. The pending id is cleared on every path, so it
        /// is used at most once.
        /// </summary>
        public Result OnExpandNode()
        {
            Result result                                                       = Result.Success;
            TreeSelectionState tsTreeState                                      = (TreeSelectionState)GetControlValue(APPROVAL_TREE_ID);

            if (tsTreeState != null)
            {
                result += ParseNode(tsTreeState.ActionNodeId, ref _SelectedNode);

                if (result.IsSuccess)
                {
                    result += LoadChildrenRule();

                    if (result.IsSuccess)
                    {
                        string nodeToBeSelected = Converter.CastToString(this.GetStateValue(STATE_PENDING_NODE_SEL_ID));
                        if (!StringExtensions.IsNullOrWhitespace(nodeToBeSelected))
                        {
                            result += Page.AddCommand(new CmdTreeSelectNode(APPROVAL_TREE_ID, nodeToBeSelected));
                        }
                    }
                }
            }

            this.ClearStateValue(STATE_PENDING_NODE_SEL_ID);
            return result;
        }

        /// <summary>
        /// Refreshes around the default node that ParseNode leaves for "NODEAPPROVALSETUP". Only
        /// the parse result is returned; the Result of the refresh itself is not.
        /// </summary>
        public Result RefreshTree()
        {
            Result result                                                       = Result.Success;
            APPROVAL_NODE nodeInfo                                              = new APPROVAL_NODE();

            result += ParseNode("NODEAPPROVALSETUP", ref nodeInfo);

            RefreshTree(nodeInfo);
            
            return result;
        }

        /// <summary>
        /// Reloads tree nodes according to the stored action. Any action containing "UPDATE" resets
        /// the parent of the given node, so its children are listed again. Any other action resets
        /// the node itself and marks it as having no more children when the count comes back empty.
        /// With no stored action it returns an error.
        /// </summary>
        public Result RefreshTree(APPROVAL_NODE selectedNodeInfo)
        {
            Result result                                                       = Result.Success;

            object pageAction                                                   = this.GetStateValue(STATE_ACTION);
            if (pageAction != null)
            {
                string action                                                   = Converter.CastToString(pageAction).ToUpper();
                if (action.Contains("UPDATE"))
                {
                    // Plain assignment rather than +=, so the command Result replaces the Success
                    // the method started with.
                    result                                                      = Page.AddCommand(new CmdResetNode(APPROVAL_TREE_ID, selectedNodeInfo.ParentNodeId));
                }
                else
                {
                    result                                                      = Page.AddCommand(new CmdResetNode(APPROVAL_TREE_ID, selectedNodeInfo.NodeId));

                    if (!this.CheckforChildren(selectedNodeInfo.NodeId).IsSuccess)
                    {
                        result                                                 += Page.AddCommand(new CmdNoMoreTreeNodes(APPROVAL_TREE_ID, selectedNodeInfo.NodeId));
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("RefreshTreeUnabletoGetSessionValue"));
            }

            return result;
        }

        /// <summary>
        /// Resets the parent of the given node and expands it. Since expanding reloads the children
        /// asynchronously, the node to select is stored in STATE_PENDING_NODE_SEL_ID for
        /// OnExpandNode to apply once the child nodes exist again.
        /// </summary>
        public Result RefreshTreeAndMaintainSelection(APPROVAL_NODE nodeInfo)
        {
            Result result                                                       = Result.Success;
            
            result                                                              = Page.AddCommand(new CmdResetNode(APPROVAL_TREE_ID, nodeInfo.ParentNodeId));

            if (result.IsSuccess)
            {
                result                                                         += Page.AddCommand(new CmdTreeExpandNode(APPROVAL_TREE_ID, nodeInfo.ParentNodeId));
            }

            this.SaveStateValue(STATE_PENDING_NODE_SEL_ID, nodeInfo.NodeId);
            
            return result;
        }

        /// <summary>
        /// Counts rows whose column equals whereParameter. tableColumn has the form "Table.Column",
        /// and its first part names the schema to load. If whereParameter is null or the string
        /// default, no filter is added and every row of the table is counted. childCount is 0 if
        /// any step fails.
        /// </summary>
        public Result GetCountNumber(string tableColumn, string whereParameter, out int childCount)
		{
			Result result                                                       = Result.Success;
			// Only element 0 is used, so a tableColumn without a '.' would use the whole text as
			// the table name.
			string[] parameter                                                  = tableColumn.Split('.');
			childCount                                                          = 0;
		
			DBOperativeCollection dbReturn                                      = new DBOperativeCollection();
			if (dbReturn != null)
			{
				dbReturn.Add(new IDOperativeByCommonID(FAMILY_NAME, tableColumn));   
			}

			DBOperativeCollection dbWhere                                       = new DBOperativeCollection();
			if (whereParameter != null && whereParameter != NullDefault.StringDefault)
			{
				dbWhere.Add(new IDOperativeByCommonID(FAMILY_NAME, tableColumn, ComparisonOperator.Equals, whereParameter));
			}

			CDBSchema sc	                                                    = new CDBSchema();
			DataSource ds	                                                    = new DataSource();	
			SchemaLoader sl                                                     = new SchemaLoader(CurrentUser.GetProvider());
			
			// The schema is generated and then extended by the same common id before the data
			// source is built from it, and SelectCount runs only when each earlier step succeeded.
			result                                                             += sl.GenerateSchemaByCommonID(FAMILY_NAME, parameter[0], ref sc);
            if (result.IsSuccess)
            {
                result                                                         += sl.AddToSchemaByCommonID(FAMILY_NAME, parameter[0], ref sc);
                if (result.IsSuccess)
                {
                    result                                                     += ds.Init(sc, CurrentUser.GetProvider());
                    if (result.IsSuccess)
                    {
                        result                                                 += ds.SelectCount(dbReturn, dbWhere, ref childCount);
                    }
                    else
                    {
                        result                                                 += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("GetCountNumberUnabletoRunStatement"));
                    }
                }
                else
                {
                    result                                                     += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("GetCountNumberUnabletoLoadSchema"));
                }
            }

			return result;
		}

        /// <summary>
        /// Saves the open editor's record. After the page controls pass validation, the stored
        /// action, parent key and node key decide which save runs. A successful save closes the
        /// editor with OnCloseWindow as its handler, and a failure is turned into field messages by
        /// CheckFailure.
        /// </summary>
        public Result OnSaveRecord()
		{
			Result result                                                       = Result.Success;
	
            if (this.ValidatePageControls())
            {
			    string currentAction                                            = NullDefault.StringDefault;
			    int parentId                                                    = NullDefault.IntDefault;
			    int nodeId                                                      = NullDefault.IntDefault;

			    object action                                                   = this.GetStateValue(STATE_ACTION);
			    object parent                                                   = this.GetStateValue(STATE_PARENT_ID);
			    object node                                                     = this.GetStateValue(STATE_CHILD_ID);

			    // An add of a group has no parent or child record, so both values are forced to
			    // the int default. Without this, the null check below would fail the save.
			    if (Converter.CastToString(action).ToUpper().Equals("ADDAPPROVALGROUP"))
			    {
				    parent                                                      = NullDefault.IntDefault;
				    node                                                        = NullDefault.IntDefault;
			    }

			    if (action != null && parent != null && node != null)
			    {
				    currentAction                                               = Converter.CastToString(action).Trim().ToUpper();
				    parentId                                                    = Converter.CastToInt(parent);
				    nodeId                                                      = Converter.CastToInt(node);
			    }
			    else
			    {
				    result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("OnSaveRecordUnabletoGetSessionValue"));
			    }
    	
			    if (result.IsSuccess)
			    {
                    // Resets the current page before saving, so a later InitialLoad renders the
                    // main view rather than an editor.
                    this.SaveStateValue(STATE_CURRENT_PAGE, ADVANCED_APPROVAL_PAGE);

				    if (currentAction.Equals("ADDAPPROVALGROUP") || currentAction.Equals("UPDATEAPPROVALGROUP"))
				    {
					    result += OnSaveApprovalGroupRecord(currentAction, parentId, nodeId);
				    }
				    else if (currentAction.Equals("ADDAPPROVALSCHEME") || currentAction.Equals("UPDATEAPPROVALSCHEME"))
				    {
					    result += OnSaveApprovalSchemeRecord(currentAction, parentId, nodeId);
				    }
				    else if (currentAction.Equals("ADDAPPROVALLEVEL") || currentAction.Equals("UPDATEAPPROVALLEVEL"))
				    {
                        // If an option's dropdown says "Formula" but its formula box is blank, a
                        // Yes/No message box is opened and the method returns without saving or
                        // closing the editor.
                        if (!ValidateFormulaNames())
                        {
                            string msg = LoadLocalString("FormulaNameNotProvided");
                            result += OpenMessageBox(msg, CmdShowMessageBox.MessageBoxType.YesNo);
                            return result;
                        }
					    result += OnSaveApprovalLevelRecord(currentAction, parentId, nodeId);
				    }

				    if (result.IsSuccess)
				    {
					    result += CloseModalView("OnCloseWindow");
				    }
				    else
				    {				
					    // Replaces the failed Result with CheckFailure's Result. Codes with a
					    // known edit box become validation messages there, and other codes are
					    // re-raised with their description.
					    result = CheckFailure(result.Code, result.Description);
				    }
			    }
            }

			return result;
		}

        /// <summary>
        /// Swaps the approval option container to match the level's ApprovalOption. For
        /// "SpecificLevel" it also loads the referenced level so its name appears in the name box.
        /// The clicked-node id is reset so InitialLoad(controlName) does not treat the editor as
        /// the read-only level view.
        /// </summary>
        public Result OnSelectApprovalLevelApprovalOption()
		{
			Result result                                                       = Result.Success;
			this.SaveStateValue(STATE_SELECTED_NODE_NAME, NullDefault.StringDefault);

			IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
			
			string approvalOption                                               = approvalLevel.ApprovalOption.ToString();
			string containerCtrl                                                = GetControlContainerId("uccApprovalOption");
			
			if (approvalOption.Equals("Formula"))
			{
				result += SwapView(containerCtrl, PagePath + "\\" + APPROVAL_OPTION_FORMULA_PAGE);
			}
			else if (approvalOption.Equals("SpecificLevel"))
			{
				result += SwapView(containerCtrl, PagePath + "\\" + APPROVAL_OPTION_VALUE_PAGE);
				// Looks up the level by the key stored on the option. When that key points at no
				// row, IsNoDataFound holds and the name box is left as it is.
				IApprovalLevel specificApprovalLevel                            = NewComponent<IApprovalLevel>();
				specificApprovalLevel.ApprovalLevelKey                          = approvalLevel.ApprovalOptionSpecific.ApprovalLevelKey;
				result += specificApprovalLevel.Load();

				if (result.IsSuccess && !result.IsNoDataFound)
				{
					result += SetControlValue(GetDecoratedName("ebApprovalOptionValueName"), specificApprovalLevel.ApprovalLevelName);
				}
			}
			else
			{
				result += SwapView(containerCtrl, PagePath + "\\" + APPROVAL_OPTION_BLANK_PAGE);
			}

			return result;
		}

        /// <summary>
        /// Rejection counterpart of OnSelectApprovalLevelApprovalOption, using RejectionOption and
        /// RejectionOptionSpecific. The level name is loaded only when the view swap succeeded.
        /// </summary>
        public Result OnSelectApprovalLevelRejectionOption()
		{
			Result result                                                       = Result.Success;

			this.SaveStateValue(STATE_SELECTED_NODE_NAME, NullDefault.StringDefault);

			IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
			string rejectionOption                                              = approvalLevel.RejectionOption.ToString();
			string containerCtrl                                                = GetControlContainerId("uccRejectionOption");
			if (rejectionOption.Equals("Formula"))
			{
				result += SwapView(containerCtrl, PagePath + "\\" + REJECTION_OPTION_FORMULA_PAGE);
			}
			else if (rejectionOption.Equals("SpecificLevel"))
			{
				result += SwapView(containerCtrl, PagePath + "\\" + REJECTION_OPTION_VALUE_PAGE);

				if (result.IsSuccess)
				{
					IApprovalLevel specificApprovalLevel                        = NewComponent<IApprovalLevel>();
					specificApprovalLevel.ApprovalLevelKey                      = approvalLevel.RejectionOptionSpecific.ApprovalLevelKey;
					result += specificApprovalLevel.Load();

					if (result.IsSuccess && !result.IsNoDataFound)
					{
						result += SetControlValue(GetDecoratedName("ebRejectionOptionValueName"), specificApprovalLevel.ApprovalLevelName);
					}
				}
			}
			else
			{
				result += SwapView(containerCtrl, PagePath + "\\" + REJECTION_OPTION_BLANK_PAGE);
			}

			return result;
		}

        /// <summary>
        /// Builds a tree node from nodeInfo, sets its icon from the node type, and asks the tree to
        /// add it under ParentNodeId. Up to two context menus are attached, each skipped when its
        /// text is blank. Each call runs one child-count query through CheckforChildren, so that
        /// the tree shows an expand mark only where children exist.
        /// </summary>
        private Result AddCodeNode(APPROVAL_NODE nodeInfo, string menuFirstOption, int menuFirstAccessId,
                                                        string menuSecondOption, int menuSecondAccessId)
        {
			Result result                                                       = Result.Success;
            TreeNodeWeb moduleNode                                              = new TreeNodeWeb(nodeInfo.NodeId, nodeInfo.NodeText);
			switch (nodeInfo.NodeType)
			{
				case APPROVAL_NODE_TYPE.Group:
                    moduleNode.IconUrl                                          = "multifolder";
					break;
				case APPROVAL_NODE_TYPE.Scheme:
                    moduleNode.IconUrl                                          = "folder";
					break;
				case APPROVAL_NODE_TYPE.Level:
                    moduleNode.IconUrl                                          = "page";
					break;
			}
                

            if (CheckforChildren(nodeInfo.NodeId).IsSuccess)
            {
                moduleNode.MightHaveChildren                                    = true;
            }
            else
            {
                moduleNode.MightHaveChildren                                    = false;
            }

			result                                                             += Page.AddCommand(new CmdAddTreeNode(APPROVAL_TREE_ID, nodeInfo.ParentNodeId, moduleNode));

            if (result.IsSuccess)
            {
				if (!StringExtensions.IsNullOrWhitespace(menuFirstOption))
				{
					AddContextMenu(menuFirstOption, moduleNode, menuFirstAccessId);
				}
				
				if (!StringExtensions.IsNullOrWhitespace(menuSecondOption))
				{
					AddContextMenu(menuSecondOption, moduleNode, menuSecondAccessId);
				}
            }

            return result;
        }
        
        /// <summary>
        /// Builds a scheme node id from its group node id. Given "Group_p_5_Setup:0" and scheme key
        /// 12, the parent splits into {Group, p, 5, Setup:0}, and the result is
        /// "Scheme_5_12_Setup:0|Group:p". ParentKey becomes the group key 5, and the parent's type
        /// and ParentKey are appended as one more '|' segment.
        /// </summary>
        private void ConstructApprovalSchemeNode(IApprovalScheme approvalScheme, string parentNodeId, out APPROVAL_NODE nodeInfo)
        {
            nodeInfo                                                            = new APPROVAL_NODE();

            nodeInfo.NodeType                                                   = APPROVAL_NODE_TYPE.Scheme;
            nodeInfo.NodeText                                                   = approvalScheme.SchemeName;
            nodeInfo.ParentNodeId                                               = parentNodeId;

            string[] splitParams                                                = parentNodeId.Split('_');

            if (splitParams.Length > 0)
            {
                nodeInfo.NodeId                                                 = APPROVAL_NODE_TYPE.Scheme + "_" + splitParams[2] + "_" + approvalScheme.ApprovalSchemeKey + "_" + splitParams[3] + "|" + splitParams[0] + ":" + splitParams[1];
            }
        }

        /// <summary>
        /// Builds the scheme node and adds it with "Open Approval Scheme" and "Create Approval
        /// Level" menus.
        /// </summary>
        private Result AddApprovalSchemeNode(IApprovalScheme approvalScheme, string parentNodeId, out APPROVAL_NODE nodeInfo)
        {
            Result result                                                       = Result.Success;

            ConstructApprovalSchemeNode(approvalScheme, parentNodeId, out nodeInfo);

            string[] splitParams                                                = parentNodeId.Split('_');

            if (splitParams.Length > 0)
            {
				result                                                         += AddCodeNode(nodeInfo, OPEN_SCHEME_CONTEXT_MENU, OPEN_SCHEME_ACCESS_CODE,
                                                                                                        CREATE_LEVEL_CONTEXT_MENU, ADD_LEVEL_ACCESS_CODE);

            }

            return result;
        }

        /// <summary>
        /// Same scheme as the scheme nodes, one level deeper. Given "Scheme_5_12_Setup:0|Group:p"
        /// and level key 30, the result is "Level_12_30_Setup:0|Group:p|Scheme:5", and ParseNode
        /// turns that back into the scheme id as the ParentNodeId.
        /// </summary>
        private void ConstructApprovalLevelNode(IApprovalLevel approvalLevel, string parentNodeId, out APPROVAL_NODE nodeInfo)
        {
            nodeInfo                                                            = new APPROVAL_NODE();

            nodeInfo.NodeType                                                   = APPROVAL_NODE_TYPE.Level;
            nodeInfo.NodeText                                                   = approvalLevel.ApprovalLevelName;
            nodeInfo.ParentNodeId                                               = parentNodeId;

            string[] splitParams                                                = parentNodeId.Split('_');

            if (splitParams.Length > 0)
            {
                nodeInfo.NodeId                                                 = APPROVAL_NODE_TYPE.Level + "_" + splitParams[2] + "_" + approvalLevel.ApprovalLevelKey + "_" + splitParams[3] + "|" + splitParams[0] + ":" + splitParams[1];
            }
        }

        /// <summary>
        /// Level nodes get only the open menu, since levels have no children to create.
        /// </summary>
        private Result AddApprovalLevelNode(IApprovalLevel approvalLevel, string parentNodeId, out APPROVAL_NODE nodeInfo)
        {
            Result result                                                       = Result.Success;

            ConstructApprovalLevelNode(approvalLevel, parentNodeId, out nodeInfo);

            result                                                             += AddCodeNode(nodeInfo, OPEN_LEVEL_CONTEXT_MENU, OPEN_LEVEL_ACCESS_CODE, NullDefault.StringDefault, DEFAULT_ACCESS_CODE);


            return result;
        }

        /// <summary>
        /// The menu text doubles as the rule parameter, which is how OnContextMenuClick learns
        /// which item was chosen.
        /// </summary>
        private void AddContextMenu(string menuText, TreeNodeWeb node, int accessId)
        {
            MenuCommand mnuCmdAdd                                               = new MenuCommand(menuText, "OnContextMenuClick");
            
            if (mnuCmdAdd != null)
            {
                mnuCmdAdd.ServerRuleParameter                                   = menuText;
                mnuCmdAdd.ViewAccessId                                          = accessId;
                node.ContextMenu.Add(mnuCmdAdd);
            }
        }
        
        /// <summary>
        /// Builds a group node id under the currently selected node. For selected "Setup_0_0_0" and
        /// group key 5, it gives "Group_0_5_0|Setup:0", which ParseNode maps back to the parent
        /// "Setup_0_0_0".
        /// </summary>
        private Result AddApprovalSetupChildNode(IApprovalGroup approvalGroup)
        {
            Result result                                                       = Result.Success;
            
            string[] splitParams                                                = _SelectedNode.NodeId.Split('_');
           
            if (splitParams.Length > 0)
            {
			    APPROVAL_NODE nodeInfo                                          = new APPROVAL_NODE();
                
                nodeInfo.NodeType                                               = APPROVAL_NODE_TYPE.Group;
                nodeInfo.NodeId                                                 = APPROVAL_NODE_TYPE.Group + "_" + _SelectedNode.NodeKey + "_" + approvalGroup.ApprovalGroupKey + "_" + splitParams[3] + "|" + splitParams[0] + ":" + _SelectedNode.ParentKey;
                nodeInfo.NodeText                                               = approvalGroup.ApprovalGroupName;
                nodeInfo.ParentNodeId                                           = _SelectedNode.NodeId;
                


                result                                                         += AddCodeNode(nodeInfo, OPEN_GROUP_CONTEXT_MENU, OPEN_GROUP_ACCESS_CODE,
                                                                                                        CREATE_SCHEME_CONTEXT_MENU, ADD_SCHEME_ACCESS_CODE);
            }

            return result;
        }

        /// <summary>
        /// Skips null components, so a type that cannot be created is simply absent from CompList,
        /// and later GetByID lookups for it hit their null branches.
        /// </summary>
        private void AddToComplist(IComponent component, string alias)
		{
			if (component != null)
			{
				CompList.Add(component, alias);
			}
		}

        /// <summary>
        /// Maps a failed save's code to a validation message on the edit box it concerns.
        /// Unrecognised codes are re-raised as errors with the original description.
        /// </summary>
        private Result CheckFailure(long code, string description)
		{
			Result result               = Result.Success;

			switch (code)
			{
				case ResultCodesApplet.DUPLICATEGroup:
                    result += base.Page.AddCommand(new CmdSetValidationMsg(base.GetDecoratedName("ebGroupName"), LoadLocalString("DUPLICATEGroupName")));
					break;
				case ResultCodesApplet.INVALIDBypassAmount:
					result += base.Page.AddCommand(new CmdSetValidationMsg(base.GetDecoratedName("ebBypassAbove"), LoadLocalString("INVALIDBypassAmount")));
					break;
                case ResultCodesApplet.DUPLICATEApproveUpTo:
                    result += base.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebApproveUpTo"), LoadLocalString("DUPLICATEApproveUpToAmount")));                    
                    break;
				case ResultCodesApplet.DUPLICATEScheme:
					result += base.Page.AddCommand(new CmdSetValidationMsg(base.GetDecoratedName("ebSchemeName"), LoadLocalString("DUPLICATESchemeCode")));
					break;
				case ResultCodesApplet.DUPLICATESchemeOrder:
					result += base.Page.AddCommand(new CmdSetValidationMsg(base.GetDecoratedName("ebOrder"), LoadLocalString("DUPLICATESchemeOrderValue")));
					break;
				case ResultCodesApplet.DUPLICATELevel:
					result += base.Page.AddCommand(new CmdSetValidationMsg(base.GetDecoratedName("ebApprovalLevelName"), LoadLocalString("DUPLICATELevelCode")));
					break;
				// These two plain numeric codes open a message box instead of marking a field.
				case 2018:
					result += base.OpenMessageBox(LoadLocalString("RECORDChanged"));
					break;
				case 6011:
					result = base.OpenMessageBox(LoadLocalString("PRIMARYKeyViolation"));
					break;
				default:
					result += new Result(this, code, ResultSeverity.Error, description);
					break;
			}

			return result;
		}

        /// <summary>
        /// Records the parent key, the node key, the node id and the action, then opens the editor
        /// page as a modal window. OnSaveRecord and OnCloseWindow later read all of these back.
        /// page must begin with a separator, since it is appended directly to PagePath.
        /// </summary>
        private Result OpenApprovalPopup(string page, int width, int height, string windowTitle, string pageMode, 
                                                                                                 string parentId)
		{		     
            Result result                                                       = Result.Success;
			this.SaveStateValue(STATE_PARENT_ID, parentId);
			this.SaveStateValue(STATE_CHILD_ID, _SelectedNode.NodeKey);
			this.SaveStateValue(STATE_SELECTED_NODE_ID, _SelectedNode.NodeId);

			this.SaveStateValue(STATE_ACTION, pageMode);
			result += base.OpenModalWindow(PagePath + page, width, height, windowTitle);

			return result;
		}

		/// <summary>
		/// Parses "Type_ParentKey_NodeKey_Rest" into nodeInfo and rebuilds the parent node id from
		/// Rest. The last '|' segment of Rest holds the parent's "Type:ParentKey", and the text
		/// before that '|' is the parent's own Rest. For example, "Scheme_5_12_Setup:0|Group:p"
		/// gives "Group_p_5_Setup:0". Ids without exactly four parts leave nodeInfo unchanged, and
		/// the method still returns success.
		/// </summary>
		private Result ParseNode(string node, ref APPROVAL_NODE nodeInfo)
		{
			Result result                                                       = Result.Success;

			string[] splitParams                                                = node.Split('_');

			if (splitParams.Length == 4)
			{
				// Enum.Parse throws if the first part is not an APPROVAL_NODE_TYPE member name.
				APPROVAL_NODE_TYPE enType                                       = (APPROVAL_NODE_TYPE)Enum.Parse(typeof(AdvancedApprovalSetupApplet.APPROVAL_NODE_TYPE), splitParams[0]);
                nodeInfo.NodeType                                               = enType;
                nodeInfo.ParentKey                                              = splitParams[1];
                nodeInfo.NodeKey                                                = splitParams[2];
                nodeInfo.NodeId                                                 = node;

				string parentNode                                               = NullDefault.StringDefault;
				string[] splitParamsAll                                         = splitParams[3].Split('|');

				if (splitParamsAll.Length > 0)
				{
					string[] splitParamsNew                                     = splitParamsAll[splitParamsAll.Length - 1].Split(':');

					// LastIndexOf('|') > 0 means Rest has at least one ancestry segment. For
					// "Setup:0|Group:p" the '|' sits at index 7, so Rest before it is "Setup:0".
					if (splitParams[3].LastIndexOf('|') > 0)
					{
						parentNode                                              = splitParamsNew[0] + "_" + splitParamsNew[1] + "_" + splitParams[1] + "_" + splitParams[3].Substring(0, splitParams[3].LastIndexOf('|'));
					}
					else if (splitParamsNew.Length > 1)
					{
						// Rest with no '|' but a ':' belongs to a node directly under the root.
						// For "Setup:0" this gives "Setup_0_" + ParentKey + "_0". A bare "0", as
						// in the root id, matches neither branch and leaves the parent id at its
						// default.
						parentNode                                              = splitParamsNew[0] + "_" + splitParamsNew[1] + "_" + splitParams[1] + "_0";
					}
				}

				nodeInfo.ParentNodeId                                           = parentNode;
			}

			return result;
		}

		/// <summary>
		/// Hides the bypass amount box when the scheme uses the FullySequential style, the same
		/// case in which the save forces the bypass to zero. During an add the scheme comes from
		/// STATE_PARENT_ID, because the new level has no scheme yet. Otherwise it comes from the
		/// loaded level's own scheme key.
		/// </summary>
		private Result SetByPassAmountVisibility()
		{
			Result result                                                       = Result.Success;
			bool showBypassAmount                                               = false;

			IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
			if (approvalLevel != null)
			{
				object action                                                   = this.GetStateValue(STATE_ACTION);
				if (action != null)
				{
					string pageAction                                           = Converter.CastToString(action).Trim().ToUpper();
					if (pageAction.Equals("ADDAPPROVALLEVEL"))
					{
						showBypassAmount                                        = true;
						object parentId                                         = this.GetStateValue(STATE_PARENT_ID);
						if (parentId != null)
						{
							int approvalSchemeKey                               = Converter.CastToInt(parentId);
							IApprovalScheme approvalScheme                      = base.NewComponent<IApprovalScheme>();
							result += approvalScheme.Load(x => x.ApprovalSchemeKey == approvalSchemeKey);

							if (result.IsSuccess && !result.IsNoDataFound)
							{
								if (approvalScheme.ApprovalStyle.Equals(ApprovalStyle.FullySequential))
								{
									result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebBypassAbove"), "Visible", false));
								}
							}
						}
					}
				}

				if (!showBypassAmount)
				{
					IApprovalScheme approvalScheme                              = base.NewComponent<IApprovalScheme>(CurrentUser);
					result += approvalScheme.Load(x => x.ApprovalSchemeKey == approvalLevel.ApprovalScheme.ApprovalSchemeKey);
					if (result.IsSuccess)
					{
						if (approvalScheme.ApprovalStyle.Equals(ApprovalStyle.FullySequential))
						{
							result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebBypassAbove"), "Visible", false));
						}
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("SetByPassAmountVisibilityUnabletoLoadObj"));
			}

			return result;
		}

        /// <summary>
        /// Sets edit, add and delete on the named grid together. A missing grid gives only a
        /// warning Result.
        /// </summary>
        private Result DisableGrid(string controlName, bool allowEdit)
		{
			Result result                                                       = Result.Success;

			Grid gridControl                                                    = (Grid)this.FindControl(controlName);
			if (gridControl != null)
			{
				gridControl.CanEdit                                             = allowEdit;
				gridControl.CanAdd                                              = allowEdit;
				gridControl.CanDelete                                           = allowEdit;
			}
			else
			{
				result                                                         += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Warning, LoadLocalString("DisableGridUnabletoFindGridControl"));
			}

			return result;
		}

        /// <summary>
        /// Sets up the group editor. The group name box is enabled only when adding, so names are
        /// fixed on update. The save button is then enabled. With no stored action it fails and
        /// leaves the button as it is.
        /// </summary>
        private Result RenderApprovalGroupPage()
		{
			Result result                                                       = Result.Success;

			object action                                                       = this.GetStateValue(STATE_ACTION);
			if (action != null)
			{
				string pageAction                                               = Converter.CastToString(action).Trim().ToUpper();
				if (pageAction.Equals("ADDAPPROVALGROUP"))
				{
					result += base.EnableControl("ebGroupName", true);
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("RenderApprovalGroupPageUnabletoGetSessionValue"));
			}

			if (result.IsSuccess)
			{
				// The false argument clears the button's disabled flag, so the save button becomes
				// active.
				result += EnableNavigationButton("nbApprovalGroup", "btnApprovalGroupTypeSave", false);
			}

			return result;
		}

        /// <summary>
        /// Scheme counterpart of RenderApprovalGroupPage, enabling the scheme name box only when
        /// adding.
        /// </summary>
        private Result RenderApprovalSchemePage()
		{
			Result result                                                       = Result.Success;

			object action                                                       = this.GetStateValue(STATE_ACTION);
			if (action != null)
			{
				string pageAction                                               = Converter.CastToString(action).Trim().ToUpper();
				if (pageAction.Equals("ADDAPPROVALSCHEME"))
				{
					result += base.EnableControl("ebSchemeName", true);
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("RenderApprovalSchemePageUnabletoGetSessionValue"));
			}

			if (result.IsSuccess)
			{
				result += EnableNavigationButton("nbApprovalScheme", "btnApprovalSchemeSave", false);
			}

			return result;
		}

        /// <summary>
        /// Level counterpart. When adding, it also enables the name box and loads the option
        /// controls. In both modes it loads the role grid into state before enabling the save
        /// button.
        /// </summary>
        private Result RenderApprovalLevelPage()
		{
			Result result                                                       = Result.Success;

			object action                                                       = this.GetStateValue(STATE_ACTION);
			if (action != null)
			{
				string pageAction                                               = Converter.CastToString(action).Trim().ToUpper();
				if (pageAction.Equals("ADDAPPROVALLEVEL"))
				{
					result += base.EnableControl("ebApprovalLevelName", true);
					result += LoadApprovalLevelControls();
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("RenderApprovalLevelPageUnabletoGetSessionValue"));
			}

			if (result.IsSuccess)
			{
				result                                                         += LoadApprovalRoleGrid();
			}
			
			if (result.IsSuccess)
			{
				result                                                         += EnableNavigationButton("nbApprovalLevel", "btnApprovalLevelSave", false);
			}

			return result;
		}

		/// <summary>
		/// Runs the bypass visibility check, then the approval option, then the rejection option,
		/// each only after the previous one succeeded.
		/// </summary>
		private Result LoadApprovalLevelControls()
		{
			Result result                                                       = Result.Success;
			result += SetByPassAmountVisibility();

			if (result.IsSuccess)
			{
				result += OnSelectApprovalLevelApprovalOption();

				if (result.IsSuccess)
				{
					result += OnSelectApprovalLevelRejectionOption();
				}
			}

			return result;
		}
		
        /// <summary>
        /// Prefers the decorated (fully qualified) control id and falls back to the plain id when
        /// decoration returns null or empty.
        /// </summary>
        private string GetControlContainerId(string id)
		{
			string containerId = GetDecoratedName(id);

			if (!string.IsNullOrEmpty(containerId))
			{
				return containerId;
			}
			else
			{
				return id;
			}
		}
        
        /// <summary>
        /// Counts the children of the node's record: groups for the setup node, schemes with this
        /// group key, or levels with this scheme key. Levels always count zero. A count of zero or
        /// less, or a failed count, adds a warning Result, so callers read anything other than
        /// IsSuccess as no children.
        /// </summary>
        private Result CheckforChildren(string nodeId)
        {
            Result result                                                       = Result.Success;
            int childrenCount                                                   = NullDefault.IntDefault;
            APPROVAL_NODE nodeInfo                                              = new APPROVAL_NODE();

            result += ParseNode(nodeId, ref nodeInfo);

            if (result.IsSuccess)
            {
                switch (nodeInfo.NodeType)
                {
                    case APPROVAL_NODE_TYPE.Setup:
                        result                                                 += GetCountNumber("ApprovalGroup.ApprovalGroupKey", nodeInfo.NodeKey, out childrenCount);
                        break;
                    case APPROVAL_NODE_TYPE.Group:
                        result                                                 += GetCountNumber("ApprovalScheme.ApprovalGroup", nodeInfo.NodeKey, out childrenCount);
                        break;
                    case APPROVAL_NODE_TYPE.Scheme:
                        result                                                 += GetCountNumber("ApprovalLevel.ApprovalScheme", nodeInfo.NodeKey, out childrenCount);
                        break;
                    default:
						childrenCount = 0;
					    break;
				}
            }

			if (result.IsSuccess)
			{
				if (childrenCount <= 0)
				{
					result += new Result(this, ResultCodesApplet.NORefresh, ResultSeverity.Warning, LoadLocalString("CheckforChildrenNoChildrenNode"));
				}
			}
			else
			{	
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Warning, LoadLocalString("CheckforChildrenErrorCheckingChildrenNode"));
			}

			return result;
		}

        /// <summary>
        /// Levels have no branch here, so expanding a level node loads nothing.
        /// </summary>
        private Result LoadChildrenRule()
        {
            Result result                                                       = Result.Success;
            switch (_SelectedNode.NodeType)
            {
                case APPROVAL_NODE_TYPE.Setup:
                    result                                                     += LoadChildrenForRootNode();
                    break;
                case APPROVAL_NODE_TYPE.Group:
                    result                                                     += LoadChildrenForApprovalGroup();
                    break;
                case APPROVAL_NODE_TYPE.Scheme:
                    result                                                     += LoadChildrenForApprovalScheme();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Opens the group editor. On the setup node it clears the shared group component for an
        /// add. On a group node it loads that group for an update and passes its ParentKey as the
        /// parent id. If the group no longer exists, a "NoDataFound" message is shown and no editor
        /// opens.
        /// </summary>
        public Result OnLoadApprovalGroupPopup()
        {
            Result result                                                       = Result.Success;
            
			// The tree state is parsed again here, so the method also works when it is called
			// directly and not through OnContextMenuClick.
			TreeSelectionState tsTreeState                                      = (TreeSelectionState)GetControlValue(APPROVAL_TREE_ID);

			if (tsTreeState != null)
			{
				result += ParseNode(tsTreeState.ActionNodeId, ref _SelectedNode);
                this.SaveStateValue(STATE_SELECTED_NODE_INFO, _SelectedNode);
			}

			IApprovalGroup approvalGroup                                        = (IApprovalGroup)CompList.GetByID(APPROVAL_GROUP);
			
            if (approvalGroup != null)
			{
				result                                                         += approvalGroup.Clear();
				
                if (result.IsSuccess)
				{
					APPROVAL_NODE_TYPE nodeType                                 = _SelectedNode.NodeType;

					if (nodeType == APPROVAL_NODE_TYPE.Setup)
					{
                        this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalGroup);
                        string parentId                                         = _SelectedNode.NodeKey;
						result += OpenApprovalPopup("/" + GROUP_PAGE, 650, 415, LoadLocalString(APPROVAL_GROUP), "AddApprovalGroup", parentId);
					}
					else
					{
						approvalGroup.ApprovalGroupKey                          = Converter.CastToInt(_SelectedNode.NodeKey);
						// Assignment here replaces any earlier warning in result with the load's
						// outcome.
						result                                                  = approvalGroup.Load();

                        if (result.IsSuccess)
                        {
                            if (result.IsNoDataFound)
                            {
                                result                                         += OpenMessageBox(LoadLocalString("NoDataFound"));
                            }
                            else
                            {
                                this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalGroup);
                                result                                         += OpenApprovalPopup("/" + GROUP_PAGE, 650, 415, LoadLocalString(APPROVAL_GROUP), "UpdateApprovalGroup", _SelectedNode.ParentKey);
                            }
                        }
                        else
                        {
                            result                                             += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnLoadApprovalGroupPopupUnabletoLoadObj"));
                        }
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnLoadApprovalGroupPopupUnabletoLoadObj"));
			}

			return result;
        }
		
		/// <summary>
		/// Opens the scheme editor for the node in _SelectedNode. On a group node it prepares a new
		/// scheme with the next priority order. On a scheme node it loads that scheme for an
		/// update, remembering its current order.
		/// </summary>
		private Result OnLoadApprovalSchemePopup()
		{
            Result result                                                       = Result.Success;

			IApprovalScheme approvalScheme                                      = (IApprovalScheme)CompList.GetByID(APPROVAL_SCHEME);
			if (approvalScheme != null)
            {
				this.ClearStateValue(STATE_ORIG_SCHEME_ORDER);
				result += approvalScheme.Clear();
				
                if (result.IsSuccess)
				{
					if (_SelectedNode.NodeType == APPROVAL_NODE_TYPE.Group)
					{
						int intPriorityOrder = 0;

                        int approvalGroupKey = Converter.CastToInt(_SelectedNode.NodeKey);
                        IApprovalSchemeCollection approvalSchemes                                          
                                                                                = base.NewComponent<IApprovalSchemeCollection>();
                        result += approvalSchemes.Load(x => x.ApprovalGroup.ApprovalGroupKey == approvalGroupKey);
                        if (result.IsSuccess)
                        {
                            if (!result.IsNoDataFound)
                            {
                                // Takes the highest existing PriorityOrder in the group. For
                                // schemes ordered 1, 3 and 4, the new scheme gets 5. A group with
                                // no schemes keeps 0 and gives 1.
                                IApprovalScheme approvalSchemeMax
                                                                                = approvalSchemes.Cast<IApprovalScheme>().OrderByDescending(x => x.PriorityOrder).FirstOrDefault();
                                                                                   
                                intPriorityOrder                                = approvalSchemeMax.PriorityOrder;
                            }

	                        // Convert.ToInt16 throws OverflowException if the next order is above
	                        // 32767.
	                        approvalScheme.PriorityOrder                        = Convert.ToInt16(intPriorityOrder + 1);
                        }

                        this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalScheme);
						// The group's own key is the parent id, so the save can scope the
						// duplicate-name and duplicate-order checks to this group.
						result += OpenApprovalPopup("/" + SCHEME_PAGE, 650, 385, LoadLocalString(APPROVAL_SCHEME), "AddApprovalScheme", _SelectedNode.NodeKey);
					}
					else
					{
						approvalScheme.ApprovalSchemeKey                        = Converter.CastToInt(_SelectedNode.NodeKey);
						result                                                  = approvalScheme.Load();
						
                        if (result.IsSuccess)
                        {
                            if (result.IsNoDataFound)
                            {
                                result                                         += OpenMessageBox(LoadLocalString("NoDataFound"));
                            }
                            else
                            {
								this.SaveStateValue(STATE_ORIG_SCHEME_ORDER, approvalScheme.PriorityOrder);
                                this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalScheme);
								// For an update the scheme's ParentKey, which is its group key,
								// serves as the parent id, so the same checks apply whether adding
								// or updating.
								result += OpenApprovalPopup("/" + SCHEME_PAGE, 650, 385, LoadLocalString(APPROVAL_SCHEME), "UpdateApprovalScheme", _SelectedNode.ParentKey);
                            }
                        }
                        else
						{
							result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnLoadApprovalSchemePopupUnabletoLoadObj"));
						}
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnLoadApprovalSchemePopupUnabletoLoadObj"));
			}

			return result;
		}

		/// <summary>
		/// Opens the level editor. On a scheme node it opens an empty level for an add, with the
		/// scheme key as the parent. On a level node it loads that level for an update, with its
		/// ParentKey (the scheme key) as the parent.
		/// </summary>
		private Result OnLoadApprovalLevelPopup()
		{		
            Result result                                                       = Result.Success;

            IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
			
            if (approvalLevel != null)
			{
				result                                                         += approvalLevel.Clear();

                if (result.IsSuccess)
                {
                    if (_SelectedNode.NodeType == APPROVAL_NODE_TYPE.Scheme)
                    {
                        this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalLevel);
                        result += OpenApprovalPopup("/" + LEVEL_PAGE, 700, 500, LoadLocalString(APPROVAL_LEVEL), "AddApprovalLevel", _SelectedNode.NodeKey);
                    }
                    else
                    {
                        approvalLevel.ApprovalLevelKey                          = Converter.CastToInt(_SelectedNode.NodeKey);
                        result                                                  = approvalLevel.Load();

                        if (result.IsSuccess)
                        {
                            if (result.IsNoDataFound)
                            {
                                result                                         += OpenMessageBox(LoadLocalString("NoDataFound"));
                            }
                            else
                            {
                                this.SaveStateValue(STATE_CURRENT_PAGE, CURRENT_PAGE.ApprovalLevel);
                                result += OpenApprovalPopup("/" + LEVEL_PAGE, 700, 500, LoadLocalString(APPROVAL_LEVEL), "UpdateApprovalLevel", _SelectedNode.ParentKey);
                            }
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnLoadApprovalLevelPopupUnabletoLoadObj"));
                        }
                    }

				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Warning, LoadLocalString("OnLoadApprovalLevelPopupUnabletoLoadObj"));
			}

			return result;
		}
		
		/// <summary>
		/// Saves the shared group component. The scheme-selection formula reference is cleared when
		/// its box is blank. An add is refused when any group already has the same name, and an
		/// update is saved without a name check. parentId and nodeId are not used here.
		/// </summary>
		private Result OnSaveApprovalGroupRecord(string currentAction, int parentId, int nodeId)
		{
			Result result                                                       = Result.Success;

            IApprovalGroup approvalGroup                                        = (IApprovalGroup)CompList.GetByID(APPROVAL_GROUP);

			if (approvalGroup != null)
			{
				if (!CheckControlValue("ebApprovalSchemeFormula"))
				{
					result                                                     += approvalGroup.SchemeFormula.Clear();
				}
				
                if (result.IsSuccess)
				{
					if (currentAction.Equals("ADDAPPROVALGROUP"))
					{
                        IApprovalGroupCollection approvalGroups                                    
                                                                                = base.NewComponent<IApprovalGroupCollection>(CurrentUser);
					    // The name check is not scoped by parent, since every group sits under the
					    // single setup node.
					    result                                                 += approvalGroups.Load(x => x.ApprovalGroupName 
                                                                                                            == approvalGroup.ApprovalGroupName);

						if (result.IsSuccess)
						{
							if (approvalGroups.Count > 0)
							{
								result                                         += new Result(this, ResultCodesApplet.DUPLICATEGroup, ResultSeverity.Error, LoadLocalString("DUPLICATEGroupName"));
							}
							else
							{
								result                                         += approvalGroup.Add();
							}
						}
					}
					else
					{
						result                                                 += approvalGroup.Update();
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnSaveApprovalGroupRecordUnabletoLoadObj"));
			}

			return result;
		}
		
		/// <summary>
		/// Saves the shared scheme component. Each of the five formula references is cleared when
		/// its box is blank. The order must be unique within the group, and for an add the name
		/// must be unique within the group. Only then is the scheme added under parentId or
		/// updated.
		/// </summary>
		private Result OnSaveApprovalSchemeRecord(string currentAction, int parentId, int nodeId)
		{
			Result result                                                       = Result.Success;
				
            IApprovalScheme approvalScheme                                      = (IApprovalScheme)CompList.GetByID(APPROVAL_SCHEME);

			if (approvalScheme != null)
			{
				if (!CheckControlValue("ebInitialApprovalLevelFormula"))
				{
					result                                                     += approvalScheme.InitialLevelFormula.Clear();
				}
				if (!CheckControlValue("ebEarlyRejectionFormula"))
				{
					result                                                     += approvalScheme.EarlyRejectionFormula.Clear();
				}
				if (!CheckControlValue("ebEarlyFinalApprovalFormula"))
				{
					result                                                     += approvalScheme.EarlyFinalApprovalFormula.Clear();
				}
				if (!CheckControlValue("ebPostFinalApprovalFormula"))
				{
					result                                                     += approvalScheme.PostFinalApprovalFormula.Clear();
				}
				if (!CheckControlValue("ebPostRejectionFormula"))
				{
					result                                                     += approvalScheme.PostRejectionFormula.Clear();
				}
				
                if (result.IsSuccess)
				{
                    IApprovalSchemeCollection approvalSchemeOrder                          
                                                                                = base.NewComponent<IApprovalSchemeCollection>(CurrentUser);
                    // The scheme's own key is excluded, so an update that keeps its order passes.
                    // For example, with other schemes in the group at orders 1 and 2, saving this
                    // scheme with order 2 fails with DUPLICATESchemeOrder.
                    result                                                     += approvalSchemeOrder.Load(x => (x.ApprovalGroup.ApprovalGroupKey == parentId
                                                                                                                  && x.ApprovalSchemeKey != approvalScheme.ApprovalSchemeKey)
                                                                                                                  && (x.PriorityOrder == approvalScheme.PriorityOrder));

                    if (result.IsSuccess)
					{
						if (approvalSchemeOrder.Count > 0)
						{
							result                                             += new Result(this, ResultCodesApplet.DUPLICATESchemeOrder, ResultSeverity.Error, LoadLocalString("DUPLICATESchemeOrderValue"));
						}
					}
				}
				
                if (result.IsSuccess)
				{
					if (currentAction.Equals("ADDAPPROVALSCHEME"))
					{
                        IApprovalSchemeCollection scheme
                                                                                = base.NewComponent<IApprovalSchemeCollection>(CurrentUser);
                        result                                                 += scheme.Load(x=>  x.ApprovalGroup.ApprovalGroupKey == parentId
                                                                                                   && x.SchemeName == approvalScheme.SchemeName);

						if (result.IsSuccess)
						{
							if (scheme.Count > 0)
							{
								result                                         += new Result(this, ResultCodesApplet.DUPLICATEScheme, ResultSeverity.Error, LoadLocalString("DUPLICATESchemeCode"));
							}
							else
							{
								// The group key is set only now, just before Add, since a scheme
								// created from a group node carries no group until it is saved.
								approvalScheme.ApprovalGroup.ApprovalGroupKey   = parentId;
								result                                         += approvalScheme.Add();
							}
						}
					}
					else
					{
						result                                                 += approvalScheme.Update();
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnSaveApprovalSchemeRecordUnabletoLoadObj"));
			}

			return result;
		}

        /// <summary>
        /// Validates a level before saving. Blank formula boxes clear their references. The bypass
        /// rule depends on the scheme's approval style. No other level in the scheme may share the
        /// approve-up-to amount, and on add none may share the name. Every check runs and adds its
        /// own error, so several failures can collect in one Result.
        /// </summary>
        private Result ValidateApprovalLevel(string currentAction, int parentId, IApprovalLevel approvalLevel)
        {
            Result result                                                       = Result.Success;
            if (approvalLevel != null)
            {
                result += ValidateDefaultFKReference("ebApprovalOptionFormula", delegate()
                { return approvalLevel.ApprovalOptionFormula.Clear(); });

                result += ValidateDefaultFKReference("ebRejectionOptionFormula", delegate()
                { return approvalLevel.RejectionOptionFormula.Clear(); });
            }
							
            IApprovalScheme approvalScheme                                      = base.NewComponent<IApprovalScheme>(CurrentUser);
            result                                                             += approvalScheme.Load(x => x.ApprovalSchemeKey 
                                                                                                            == parentId);                                   
            if (result.IsSuccess)
            {
                // Fully sequential schemes do not use a bypass amount, so it is forced to zero
                // whatever the user entered.
                if (approvalScheme.ApprovalStyle == ApprovalStyle.FullySequential)
                {
                    approvalLevel.ByPassAmount                                  = 0.00m;
                }
                else
                {
                    decimal bypassAmount = this.GetControlValueContaining<decimal>("ebBypassAbove");
                    decimal approveUpToAmount = this.GetControlValueContaining<decimal>("ebApproveUpTo");
                    
                    // A bypass of zero means none. Otherwise it must not be below the
                    // approve-up-to amount. For example, bypass 500 with approve-up-to 1000 is
                    // rejected, while bypass 1500 or 0 is accepted.
                    if (bypassAmount != 0.00m && bypassAmount < approveUpToAmount)
                    {
                        result += new Result(this, ResultCodesApplet.INVALIDBypassAmount, ResultSeverity.Error, LoadLocalString("INVALIDBypassAmount"));
                    }
                }
            }

            IApprovalLevelCollection approvalLevels                             = base.NewComponent<IApprovalLevelCollection>(CurrentUser);
            // The level's own key is excluded, so an update that keeps its amount passes.
            result += approvalLevels.Load(x => x.ApprovalScheme.ApprovalSchemeKey == parentId
                                                && x.ApprovalLevelKey != approvalLevel.ApprovalLevelKey
                                                && x.ApproveUptoAmount == approvalLevel.ApproveUptoAmount);
            if (result.IsSuccess)
            {
                if (approvalLevels.Count > 0)
                {
                    result += new Result(this, ResultCodesApplet.DUPLICATEApproveUpTo, ResultSeverity.Error, LoadLocalString("DUPLICATEApproveUpToAmount"));
                }
            }

            if (currentAction.Equals("ADDAPPROVALLEVEL"))
            {
                IApprovalLevelCollection levels
                                                                                = base.NewComponent<IApprovalLevelCollection>(CurrentUser);
                result                                                         += levels.Load(x => x.ApprovalScheme.ApprovalSchemeKey == parentId
                                                                                                    && x.ApprovalLevelName == approvalLevel.ApprovalLevelName);

                if (result.IsSuccess)
                {
                    if (levels.Count > 0)
                    {
                        result += new Result(this, ResultCodesApplet.DUPLICATELevel, ResultSeverity.Error, LoadLocalString("DUPLICATELevelCode"));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the level, copies the role table from state into the level's role collection,
        /// then adds the level under parentId or updates it together with its role deletions.
        /// </summary>
        private Result OnSaveApprovalLevelRecord(string currentAction, int parentId, int nodeId)
		{
			Result result                                                       = Result.Success;

            IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);
			System.Data.DataTable dtApprovalRoles                               = this.GetStateValue(STATE_APPROVAL_ROLES) as System.Data.DataTable;
			
			result += ValidateApprovalLevel(currentAction, parentId, approvalLevel);

			if (result.IsSuccess)
			{
                result += UpdateApprovalRoleDataTable(currentAction, parentId, nodeId, approvalLevel, ref dtApprovalRoles);
			}

			if (result.IsSuccess)
			{
				// Set on the level before Add or Update, after its role collection has been
				// rebuilt from the state table.
				approvalLevel.ProcessCollectionsRecursively                     = true;
				
                if (currentAction.Equals("ADDAPPROVALLEVEL"))
				{
					approvalLevel.ApprovalScheme.ApprovalSchemeKey              = parentId;
					result += approvalLevel.Add();
				}
				else
				{
					result += UpdateApprovalLevel(approvalLevel, dtApprovalRoles);
				}
			}
			
            return result;
		}

		/// <summary>
		/// Updates the level inside a transaction, then deletes each role row marked DELETE. Each
		/// deleted role is found by role name, level key and the saved level-role key. The
		/// transaction commits only if every step succeeded; otherwise it rolls back, and an
		/// exception also rolls back after its error is recorded.
		/// </summary>
		private Result UpdateApprovalLevel(IApprovalLevel approvalLevel, System.Data.DataTable dtApprovalRoles)
        {
            Result result                                                       = Result.Success;

            result = approvalLevel.BeginTransaction();
			if (result.IsSuccess)
			{
				try
				{
					result += approvalLevel.Update();

					if (result.IsSuccess)
					{
						// Only rows marked DELETE are processed, in name order. Roles marked ADD
						// reach the database through the level's role collection instead.
						string where                                            = "gcStatus = '" + ApprovalRoleMode.DELETE + "'";
						System.Data.DataRow[] foundRows                         = dtApprovalRoles.Select(where, "gcApprovalRoleName ASC");
						IApprovalLevelRole approvalLevelRole                    = ServerApplication.NewComponent<IApprovalLevelRole>();
						result += approvalLevelRole.Clear();
						
                        if (result.IsSuccess)
						{
							foreach (System.Data.DataRow drRow in foundRows)
							{
								int levelRoleKey                                = Converter.CastToInt(drRow["gcApprovalLevelRoleKey"]);
								string approvalRoleName                         = Converter.CastToString(drRow["gcApprovalRoleName"]);

								result += approvalLevelRole.Load(x => x.ApprovalRole.ApprovalRoleName == approvalRoleName
																	  && x.ApprovalLevel.ApprovalLevelKey == approvalLevel.ApprovalLevelKey 
                                                                      && x.ApprovalLevelRoleKey == levelRoleKey);

								// Rows added in the popup carry level-role key 1, so a key of 1 or
								// less is never deleted.
								if (result.IsSuccess && approvalLevelRole.ApprovalLevelRoleKey > 1)
								{
									result += approvalLevelRole.Delete();
								}
							}
						}
					}

					if (result.IsSuccess)
					{
						result += approvalLevel.CommitTransaction();
					}
					else
					{
						result += approvalLevel.RollBackTransaction();
					}
				}
				catch (Exception e)
				{
					result += new Result(649722255998893L, ResultSeverity.Error, e);
					result += approvalLevel.RollBackTransaction();
				}
			}

            return result;
        }

        /// <summary>
        /// Rebuilds the level's role collection from the state table. On add, rows marked NONE or
        /// ADD are included, since nothing is saved yet. On update, only ADD rows are included,
        /// because NONE rows already exist and DELETE rows are removed in UpdateApprovalLevel. A
        /// null table fails with a session error.
        /// </summary>
        public Result UpdateApprovalRoleDataTable(string currentAction, int parentId, int nodeId, IApprovalLevel approvalLevel, ref System.Data.DataTable dtApprovalRoles)
		{
			Result result                                                       = Result.Success;
			
			if (dtApprovalRoles != null)
			{
				result += approvalLevel.ApprovalLevelRoles.Clear();
                
                if (result.IsSuccess)
				{
					foreach (System.Data.DataRow drRow in dtApprovalRoles.Rows)
					{
						IApprovalLevelRole approvalLevelRole                    = base.NewComponent<IApprovalLevelRole>();
						if (approvalLevelRole != null)
						{
							if (currentAction.Equals("ADDAPPROVALLEVEL"))
							{
								if (drRow["gcStatus"].Equals(Converter.CastToString(AdvancedApprovalSetupApplet.ApprovalRoleMode.ADD)) 
									|| 
									drRow["gcStatus"].Equals(Converter.CastToString(AdvancedApprovalSetupApplet.ApprovalRoleMode.NONE)))
								{
									approvalLevelRole.ApprovalRole.ApprovalRoleKey	    = Converter.CastToInt(drRow["gcApprovalRoleKey"]);
									approvalLevelRole.ApprovalLevel.ApprovalLevelKey	= approvalLevel.ApprovalLevelKey;
									approvalLevel.ApprovalLevelRoles.Add(approvalLevelRole);
								}
							}
							else
							{
								if (drRow["gcStatus"].Equals(Converter.CastToString(AdvancedApprovalSetupApplet.ApprovalRoleMode.ADD)))
								{
									approvalLevelRole.ApprovalRole.ApprovalRoleKey	    = Converter.CastToInt(drRow["gcApprovalRoleKey"]);
									approvalLevelRole.ApprovalLevel.ApprovalLevelKey	= approvalLevel.ApprovalLevelKey;
									approvalLevel.ApprovalLevelRoles.Add(approvalLevelRole);
								}
							}
						}
						else
						{
							result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("UpdateApprovalRoleDataTableUnabletoLoadObj"));
						}
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("UpdateApprovalRoleDataTableUnabletoGetSessionValue"));
			}
			
            return result;
		}

        /// <summary>
        /// Runs failureAction only when the named control is blank. Used to clear a formula
        /// reference whose box was emptied.
        /// </summary>
        public Result ValidateDefaultFKReference(string controlID, Func<Result> failureAction)
        {
            Result result = Result.Success;
            
            if (!CheckControlValue(controlID))
            {
                result                                                             += failureAction();
            }

            return result;
        }

        public Result OnApprovalStyleChange()
        {
            Result result = Result.Success;

            return result;
        }

        /// <summary>
        /// Both options must pass. For example, with the approval dropdown on "Formula" and its box
        /// blank, this returns false and OnSaveRecord stops before saving.
        /// </summary>
        private bool ValidateFormulaNames()
        {
            return ValidateFormulaName("ddApprovalOptionSpecifier", "ebApprovalOptionFormula") && ValidateFormulaName("ddRejectionOptionSpecifier", "ebRejectionOptionFormula");            
        }

        /// <summary>
        /// True unless the dropdown is set to "Formula" while the formula box is blank.
        /// </summary>
        private bool ValidateFormulaName(string ddControlID, string ebControlID)
        {
            return !CheckControlValueIfFormula(ddControlID) || CheckControlValue(ebControlID);
        }

        /// <summary>
        /// Matches the control by GetControlValueContaining and compares the value's text exactly
        /// with "Formula".
        /// </summary>
        private bool CheckControlValueIfFormula(string controlName)
        {
            object value = (controlName != null) ? GetControlValueContaining(controlName) : null;
            return value != null && value.ToString() == "Formula";
        }

        /// <summary>
        /// True only when the control has a value whose text is not blank or whitespace.
        /// </summary>
        private bool CheckControlValue(string controlName)
        {
            object value                                                        = (controlName != null) ? GetControlValueContaining(controlName) : null;

            return (value != null && !StringExtensions.IsNullOrWhitespace(Converter.CastToString(value)));
        }

        #region Loading Tree Branches
        
        /// <summary>
        /// Adds a node for every approval group under the root. It stops at the first node that
        /// fails to add. With no groups it shows a "NoDataFound" message and refreshes the tree.
        /// </summary>
        private Result LoadChildrenForRootNode()
		{
			Result result                                                       = Result.Success;

			// The collection is created fresh from its moniker rather than taken from CompList, so
			// the shared group collection is not changed.
			IApprovalGroupCollection approvalGroupCol                           = NewComponent(APPROVAL_GROUPS_MONIKER, CurrentUser) as IApprovalGroupCollection;

			if (approvalGroupCol != null)
			{
				result                                                         += approvalGroupCol.Load();

				if (result.IsSuccess)
				{
					if (result.IsNoDataFound)
					{
                        result                                                += OpenMessageBox(LoadLocalString("NoDataFound"));
						result                                                += RefreshTree();
					}
					else
					{
                        APPROVAL_NODE nodeInfo;
						foreach (IApprovalGroup approvalGroup in approvalGroupCol)
						{
							result                                             += AddApprovalGroupNode(approvalGroup, out nodeInfo);

                            if (!result.IsSuccess)
                            {
                                break;
                            }
						}
					}
				}
				else
				{
					result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("LoadChildrenForRootNodeUnabletoLoadCollectionFromDB"));
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("LoadChildrenForRootNodeUnabletoCreateCollection"));
			}

			return result;
        }

        /// <summary>
        /// Group ids always end in "Setup:0" and use the int default as their ParentKey. ParseNode
        /// therefore sees a Rest with no '|' and rebuilds the parent through its ':' branch.
        /// </summary>
        private void ConstructApprovalGroupNode(IApprovalGroup approvalGroup, out APPROVAL_NODE nodeInfo)
        {
            nodeInfo                                                            = new APPROVAL_NODE();
            nodeInfo.NodeType                                                   = APPROVAL_NODE_TYPE.Group;
            nodeInfo.NodeId                                                     = APPROVAL_NODE_TYPE.Group + "_" + NullDefault.IntDefault + "_" + approvalGroup.ApprovalGroupKey + "_" + "Setup:0";
            nodeInfo.NodeText                                                   = approvalGroup.ApprovalGroupName;
            nodeInfo.ParentNodeId                                               = ADVANCED_APPROVAL_SETUP_NODE_ID;
        }

		/// <summary>
		/// Builds a group node under the root and adds it with "Open Approval Group" and "Create
		/// Approval Scheme" menus.
		/// </summary>
		private Result AddApprovalGroupNode(IApprovalGroup approvalGroup, out APPROVAL_NODE nodeInfo)
        {
            Result result                                                       = Result.Success;
            ConstructApprovalGroupNode(approvalGroup, out nodeInfo);

            result                                                             += AddCodeNode(nodeInfo, OPEN_GROUP_CONTEXT_MENU, OPEN_GROUP_ACCESS_CODE,
                                                                                                        CREATE_SCHEME_CONTEXT_MENU, ADD_SCHEME_ACCESS_CODE);
            
            return result;
        }

        /// <summary>
        /// Loads the selected group's schemes into the shared scheme collection and adds a node for
        /// each. An empty group shows a message and refreshes the tree.
        /// </summary>
        private Result LoadChildrenForApprovalGroup()
        {
            Result result                                                       = Result.Success;
			
			IApprovalSchemeCollection approvalSchemeCol                         = (IApprovalSchemeCollection)CompList.GetByID(APPROVAL_SCHEMES);

			if (approvalSchemeCol != null)
			{
				result                                                         += approvalSchemeCol.Clear();
			}
			else
			{
				result                                                         += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("LoadChildrenForApprovalGroupUnabletoLoadCollection"));
			}

			if (result.IsSuccess)
			{
                int approvalGroupKey = Converter.CastToInt(_SelectedNode.NodeKey);
                // The load sorts by PriorityOrder descending and the loop below runs from the last
                // item back. For orders 5, 3 and 1, the nodes are therefore added as 1, 3, 5, in
                // ascending order.
                result += approvalSchemeCol.Load(x => x.ApprovalGroup.ApprovalGroupKey == approvalGroupKey, x => x.PriorityOrder.Desc());
                
                if (result.IsSuccess)
					{
						if (result.IsNoDataFound)
						{
							result += OpenMessageBox(LoadLocalString("NoDataFound"));
							result += RefreshTree();
						}
						else
						{
                            IApprovalScheme approvalScheme                      = base.NewComponent<IApprovalScheme>(CurrentUser);
                            for (int i = approvalSchemeCol.Count - 1; i >= 0; i--)
							{
                                approvalScheme.Clear();
                                approvalScheme                                  = approvalSchemeCol[i] as IApprovalScheme;

                                APPROVAL_NODE apprNode;

                                result                                         += AddApprovalSchemeNode(approvalScheme, _SelectedNode.NodeId, out apprNode);

                                if (!result.IsSuccess)
							    {
								    break;
							    }
						    }
					    }
				    }
				    else
				    {
						result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("LoadChildrenForApprovalGroupUnabletoLoadCollectionFromDB"));
				    }
			}

			return result;
        }

		/// <summary>
		/// Loads the selected scheme's levels into the shared level collection and adds a node for
		/// each, in descending approve-up-to amount. An empty scheme refreshes the tree without
		/// showing a message.
		/// </summary>
		private Result LoadChildrenForApprovalScheme()
		{
            Result result                                                       = Result.Success;

			IApprovalLevelCollection approvalLevelCol                           = (IApprovalLevelCollection)CompList.GetByID(APPROVAL_LEVELS);

			if (approvalLevelCol != null)
			{
				result                                                         += approvalLevelCol.Clear();
			}
			else
			{
				result                                                         += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("LoadChildrenForApprovalSchemeUnabletoLoadCollection"));
			}

			if (result.IsSuccess)
			{
                int approvalSchemeKey = Converter.CastToInt(_SelectedNode.NodeKey);

                result += approvalLevelCol.Load(x => x.ApprovalScheme.ApprovalSchemeKey == approvalSchemeKey,                
                                                 x => x.ApproveUptoAmount.Desc());
                if (result.IsSuccess)
				{
					if (result.IsNoDataFound)
					{
						result += RefreshTree();
					}
					else
					{
                        APPROVAL_NODE levelNodeInfo;
						foreach (IApprovalLevel approvalLevel in approvalLevelCol)
						{
							result += AddApprovalLevelNode(approvalLevel, _SelectedNode.NodeId, out levelNodeInfo);

                            if (!result.IsSuccess)
                            {
                                break;
                            }
						}
					}
				}
				else
				{
					result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("LoadChildrenForApprovalSchemeUnabletoLoadCollectionFromDB"));
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Sends a command setting btnName's disabled flag to the given value. navBar is not used.
		/// </summary>
		private Result EnableNavigationButton(string navBar, string btnName, bool disable)
		{
			Result result                                                       = Result.Success;
			result += Page.AddCommand(new CmdSetInternalButtonDisabled(btnName, disable));
			return result;
		}
		
        /// <summary>
        /// Stores a formula key on the component that owns the control. A group box sets the
        /// group's scheme formula. The five scheme boxes go through SetApprovalSchemeFormulaKey,
        /// and the two option boxes through SetApprovalLevelFormulaKey. The match is by substring,
        /// so both plain and decorated ids work. Unknown names change nothing.
        /// </summary>
        private Result SetFormulaKey(string formulaName, int formulaKey)
        {
            Result result                                                       = Result.Success;
            if (formulaName.Contains("ebApprovalSchemeFormula"))
            {
				IApprovalGroup approvalGroup                                    = (IApprovalGroup)CompList.GetByID(APPROVAL_GROUP);
				approvalGroup.SchemeFormula.HandlerKey                          = formulaKey;
            }
            else if (formulaName.Contains("ebInitialApprovalLevelFormula") 
                     || formulaName.Contains("ebEarlyRejectionFormula")
                     || formulaName.Contains("ebEarlyFinalApprovalFormula")
                     || formulaName.Contains("ebPostFinalApprovalFormula")
                     || formulaName.Contains("ebPostRejectionFormula"))
			{
				SetApprovalSchemeFormulaKey(formulaName, formulaKey);
			}
            else if (formulaName.Contains("ebApprovalOptionFormula") 
                    || formulaName.Contains("ebRejectionOptionFormula"))
            {  
				SetApprovalLevelFormulaKey(formulaName, formulaKey);
			}

			return result;
		}

        /// <summary>
        /// Writes formulaKey onto whichever of the scheme's five formula references the control
        /// name contains.
        /// </summary>
        private Result SetApprovalSchemeFormulaKey(string control, int formulaKey)
		{
			Result result                                                       = Result.Success;
			IApprovalScheme approvalScheme                                      = (IApprovalScheme)CompList.GetByID(APPROVAL_SCHEME);

			if (control.Contains("ebInitialApprovalLevelFormula"))
			{
				approvalScheme.InitialLevelFormula.HandlerKey                   = formulaKey;
            }
			else if (control.Contains("ebEarlyRejectionFormula"))
			{
				approvalScheme.EarlyRejectionFormula.HandlerKey                 = formulaKey;
			}
			else if (control.Contains("ebEarlyFinalApprovalFormula"))
			{
				approvalScheme.EarlyFinalApprovalFormula.HandlerKey             = formulaKey;
			}
			else if (control.Contains("ebPostFinalApprovalFormula"))
			{
				approvalScheme.PostFinalApprovalFormula.HandlerKey              = formulaKey;
			}
			else if (control.Contains("ebPostRejectionFormula"))
			{
				approvalScheme.PostRejectionFormula.HandlerKey                  = formulaKey;
			}

			return result;
		}

		/// <summary>
		/// Writes formulaKey onto the level's approval or rejection option formula, chosen by the
		/// control name.
		/// </summary>
		private Result SetApprovalLevelFormulaKey(string control, int formulaKey)
		{
			Result result                                                       = Result.Success;
			IApprovalLevel approvalLevel                                        = (IApprovalLevel)CompList.GetByID(APPROVAL_LEVEL);

			if (control.Contains("ebApprovalOptionFormula"))
			{
				approvalLevel.ApprovalOptionFormula.HandlerKey                  = formulaKey;
			}
			else if (control.Contains("ebRejectionOptionFormula"))
			{
				approvalLevel.RejectionOptionFormula.HandlerKey                 = formulaKey;
			}

			return result;
		}

        /// <summary>
        /// Loads the message text by resource id and shows it in an OK message box.
        /// </summary>
        private Result DisplayMessage(string msgId)
		{
			Result result                                                       = Result.Success;

			string msg                                                          = LoadLocalString(msgId);

			if (result.IsSuccess)
			{
				result  += base.OpenMessageBox(msg, CmdShowMessageBox.MessageBoxType.OK);
			}
			else
			{
				result  += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("DisplayMessageUnabletoReadResourceFile"));
			}

			return result;
		}

        /// <summary>
        /// Remembers the clicked control in the session and opens the approval role lookup.
        /// ApprovalRolePopupClosed receives the chosen role.
        /// </summary>
        public Result ApprovalRolePopupSearch()
		{
			Result result                                                       = Result.Success;
			VContext.Session[SessionPopupSource]                                = VContext.SourceID;

			result = CallChildApplet(APPROVAL_ROLE_POPUP_MONIKER, ApprovalRolePopupClosed);

			return result;
		}

        /// <summary>
        /// Adds the chosen role to the state table as an ADD row and rebinds the grid. The session
        /// entry must still be present; otherwise the call is ignored. A role already listed and
        /// not marked DELETE is refused with a warning, and the grid is left as it was.
        /// </summary>
        public Result ApprovalRolePopupClosed(params object[] val)
		{
			Result result                                                       = Result.Success;

			if (val != null && val.Length > 0)
			{
				if (VContext.Session[SessionPopupSource] != null)
				{
					VContext.Session.Remove(SessionPopupSource);
					
                    string approvalRoleName                                = Convert.ToString(val[0]);
                    IApprovalRole approvalRole                             = base.NewComponent<IApprovalRole>();
                    System.Data.DataTable dtApprovalRoles                  = this.GetStateValue(STATE_APPROVAL_ROLES) as System.Data.DataTable;

                    if (dtApprovalRoles != null)
                    {
						if (dtApprovalRoles.Rows.Count > 0)
						{
							// Case-insensitive name match that ignores DELETE rows. A role marked
							// for deletion can therefore be picked again, and the old DELETE row
							// and the new ADD row then both reach the save.
							if (dtApprovalRoles.AsEnumerable()
								.Any(row => !row["gcStatus"].Equals(Converter.CastToString(AdvancedApprovalSetupApplet.ApprovalRoleMode.DELETE))
									&& String.Compare(row.Field<String>("gcApprovalRoleName").ToUpper(), approvalRoleName.ToUpper()) == 0))
							{
								return new Result(0, ResultSeverity.Warning, LoadLocalString("RoleAlreadyExists"));
							}
		     			}

						System.Data.DataRow newApprovalRoleRow              = dtApprovalRoles.NewRow();

						approvalRole.Clear();
						result                                              += approvalRole.Load(x => x.ApprovalRoleName == approvalRoleName);
						if (result.IsSuccess)
						{
							// Key 1 marks a level-role not yet saved, so UpdateApprovalLevel never
							// tries to delete it. The internal row id fills itself from the
							// auto-increment column.
							newApprovalRoleRow["gcApprovalLevelRoleKey"] = 1;
							newApprovalRoleRow["gcApprovalRoleKey"]	= approvalRole.ApprovalRoleKey;
							newApprovalRoleRow["gcApprovalRoleName"]   = approvalRoleName;
							newApprovalRoleRow["gcStatus"]				= AdvancedApprovalSetupApplet.ApprovalRoleMode.ADD;
							dtApprovalRoles.Rows.Add(newApprovalRoleRow);
						}
					}

					// AcceptChanges keeps the table free of pending edits before it is stored back
					// in state for the next request.
					dtApprovalRoles.AcceptChanges();
					this.SaveStateValue(STATE_APPROVAL_ROLES, dtApprovalRoles);

					result += BindApprovalRoles(dtApprovalRoles);
				}
			}

			return result;
		}

        /// <summary>
        /// Handles a row deleted in the role grid. Only the first deleted key is used, looked up by
        /// the table's internal id. A role that is valid by ValidateApprovalRole is removed: an ADD
        /// row is dropped outright, and a saved row is marked DELETE. For any other role, the grid
        /// is rebound so the row reappears, and a message is shown.
        /// </summary>
        public Result DeleteApprovalRole()
		{
			Result result                                                       = Result.Success;

			GridState gridApprovalRole                                          = this.GetControlValueContaining("gridApprovalRoles") as GridState;

			if (gridApprovalRole != null)
			{
				if (gridApprovalRole.DeletedKeys.Count > 0)
				{
					System.Data.DataTable dtApprovalRoles                       = this.GetStateValue(STATE_APPROVAL_ROLES) as System.Data.DataTable;

				    if (dtApprovalRoles != null)
                    {
					    System.Data.DataRow approvalRoleRow                     = dtApprovalRoles.Rows.Find(gridApprovalRole.DeletedKeys[0]);

						bool validApprovalRole;

                        // ValidateApprovalRole reports true when any level, not only this one, has
                        // a saved link to the role name.
                        result += ValidateApprovalRole(Converter.CastToString(approvalRoleRow["gcApprovalRoleName"]), out validApprovalRole);

						if (result.IsSuccess)
						{
							if (validApprovalRole)
							{
								// An ADD row was never saved, so DataRow.Delete followed by
								// AcceptChanges removes it from the table entirely.
								if (approvalRoleRow["gcStatus"].Equals(Converter.CastToString(AdvancedApprovalSetupApplet.ApprovalRoleMode.ADD)))
								{
									approvalRoleRow.Delete();
								}
								else
								{
									approvalRoleRow["gcStatus"]			= AdvancedApprovalSetupApplet.ApprovalRoleMode.DELETE;
								}
								if (result.IsSuccess)
								{
									dtApprovalRoles.AcceptChanges();
									this.SaveStateValue(STATE_APPROVAL_ROLES, dtApprovalRoles);

									result += BindApprovalRoles(dtApprovalRoles);
								}
							}
							else
							{
								result += BindApprovalRoles(dtApprovalRoles);
								result += DisplayMessage("InvalidApprovalRoleToDelete");
							}
						}
                    }
					else
					{
						result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("DeleteApprovalRoleUnabletoGetSessionValue"));
					}
                }
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NOGridState, ResultSeverity.Error, LoadLocalString("DeleteApprovalRoleUnabletoGetGridState"));
			}

			return result;
		}

        /// <summary>
        /// Sets validApprovalRole to true when at least one saved level-role refers to the role
        /// name, and to false when none does. A failed load leaves it at NullDefault.BoolDefault
        /// and adds an error.
        /// </summary>
        private Result ValidateApprovalRole(string approvalRoleName, out bool validApprovalRole)
        {
            Result result                                                       = Result.Success;
            validApprovalRole                                                   = NullDefault.BoolDefault;

            IApprovalLevelRoleCollection approvalLevelRoles                     = base.NewComponent<IApprovalLevelRoleCollection>();
            result                                                             += approvalLevelRoles.Load(x => x.ApprovalRole.ApprovalRoleName
                                                                                                                 == approvalRoleName);
            if (result.IsSuccess)
            {
                if (approvalLevelRoles.Count > 0)
                {
                    validApprovalRole                                           = true;
                }
                else
                {
                    validApprovalRole                                           = false;
                } 
            }
            else
            {
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("ValidateApprovalRoleUnabletoLoadCollectionFromDB"));
            }

            return result;
        }

        /// <summary>
        /// Builds a new role table from the shared level's saved roles, each marked NONE. It binds
        /// the table to the grid when the grid is on the page and stores it in state. Any ADD or
        /// DELETE marks from an earlier table are replaced.
        /// </summary>
        private Result LoadApprovalRoleGrid()
        {
			Result result                                                       = Result.Success;
			System.Data.DataTable dtApprovalRoles                               = new System.Data.DataTable();

            result                                                              += CreateApprovalRoleDataTable(dtApprovalRoles);
		
            IApprovalLevel approvalLevel                                        = CompList.GetByID(APPROVAL_LEVEL) as IApprovalLevel; 

            if (approvalLevel != null)
            {
                if (result.IsSuccess)
                {
                    result                                                     += LoadApprovalRoleDataTable(dtApprovalRoles, approvalLevel);
                }
        
                if (result.IsSuccess)
                {
                    Grid approvalRoleGrid                                       = FindControl("gridApprovalRoles") as Grid;

                    if (approvalRoleGrid != null)
					{
						result += approvalRoleGrid.AddData(dtApprovalRoles);
					}
                }

                if (result.IsSuccess)
                {
                    this.SaveStateValue(STATE_APPROVAL_ROLES, dtApprovalRoles);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("LoadApprovalRoleGridUnabletoLoadCollection"));
            }

            return result;
        }

        /// <summary>
        /// Defines the role table's columns. Their order matters, because the rows are added by
        /// position. gcInternalApprovalRoleID is a read-only, auto-incrementing, unique primary key
        /// that starts at 1000, which gives each row a key that DeleteApprovalRole can find.
        /// </summary>
        private Result CreateApprovalRoleDataTable(System.Data.DataTable dtApprovalRole)
		{
			Result result                                                       = Result.Success;
			
            try
			{
                // Create an array for DataColumn objects.
                System.Data.DataColumn[] primaryColumnArray                     = new System.Data.DataColumn[1];
                
                System.Data.DataColumn columnInternalApprovalRoleKeys		    = new System.Data.DataColumn("gcInternalApprovalRoleID", Type.GetType("System.Int32"));
                columnInternalApprovalRoleKeys.ReadOnly						    = true;
                columnInternalApprovalRoleKeys.AutoIncrement					= true;
                columnInternalApprovalRoleKeys.AutoIncrementSeed				= 1000;
                columnInternalApprovalRoleKeys.AutoIncrementStep				= 1;
                columnInternalApprovalRoleKeys.Unique							= true;

                primaryColumnArray[0]                                           = columnInternalApprovalRoleKeys;

                System.Data.DataColumn colStatus							    = new System.Data.DataColumn("gcStatus", Type.GetType("System.String"));
                // New rows start as NONE unless a status is given.
                colStatus.DefaultValue											= AdvancedApprovalSetupApplet.ApprovalRoleMode.NONE;

                dtApprovalRole.Columns.Add(new System.Data.DataColumn("gcApprovalLevelRoleKey", Type.GetType("System.Int32")));
                dtApprovalRole.Columns.Add(new System.Data.DataColumn("gcApprovalRoleKey", Type.GetType("System.Int32")));
                dtApprovalRole.Columns.Add(new System.Data.DataColumn("gcApprovalRoleName", Type.GetType("System.String")));
                dtApprovalRole.Columns.Add(colStatus);
                dtApprovalRole.Columns.Add(columnInternalApprovalRoleKeys);
                dtApprovalRole.PrimaryKey                                       = primaryColumnArray;
                dtApprovalRole.AcceptChanges();
			}
			catch (Exception e)
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("CreateApprovalRoleEmployeeDataTableAddColumnsFailed"), e);
			}

			return result;
		}

		/// <summary>
		/// Adds one row for each role in the level's role collection. Each row's Result is
		/// collected and the loop continues.
		/// </summary>
		private Result LoadApprovalRoleDataTable(System.Data.DataTable dtApprovalRole, IApprovalLevel approvalLevel)
		{
            Result result                                                       = Result.Success;

            foreach (IApprovalLevelRole approvalLevelRole in approvalLevel.ApprovalLevelRoles)
            {
                result                                                         += FillApprovalRoleDataTable(dtApprovalRole, approvalLevelRole);
            }

			return result;
		}

        private Result FillApprovalRoleDataTable(System.Data.DataTable dtApprovalRole, IApprovalLevelRole approvalLevelRole)
		{
			Result result                                                       = Result.Success;

			try
			{
				// Only four values are passed, so the internal id column gets its next
				// auto-increment value.
				dtApprovalRole.Rows.Add(approvalLevelRole.ApprovalLevelRoleKey, 
                                        approvalLevelRole.ApprovalRole.ApprovalRoleKey, 
                                        approvalLevelRole.ApprovalRole.ApprovalRoleName, ApprovalRoleMode.NONE);
			}
			catch (Exception e)
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("FillApprovalRoleDataTableAddRowFailed"), e);
			}

			return result;
		}

        /// <summary>
        /// Shows the role rows not marked DELETE, sorted by role name, through a schema clone of
        /// the table. The state table itself keeps the DELETE rows for the save. The grid control
        /// is used when it is found; otherwise the grid's GridState from the control values is
        /// used.
        /// </summary>
        private Result BindApprovalRoles(System.Data.DataTable dtApprovalRole)
		{
			Result result                                                       = Result.Success;

			try
			{
				string where                                                    = "gcStatus <> '" + ApprovalRoleMode.DELETE + "'";
				System.Data.DataRow[] foundRows                                 = dtApprovalRole.Select(where, "gcApprovalRoleName ASC");
				System.Data.DataTable sortedDataTable                           = dtApprovalRole.Clone();

				foreach (System.Data.DataRow drRow in foundRows)
				{
					// The internal id is copied too, so keys taken from the bound rows still match
					// the state table's primary key when a row is deleted.
					sortedDataTable.Rows.Add(drRow["gcApprovalLevelRoleKey"], 
                                             drRow["gcApprovalRoleKey"], 
                                             drRow["gcApprovalRoleName"], 
                                             drRow["gcStatus"], 
                                             drRow["gcInternalApprovalRoleID"]);
				}
				
                {
                    Grid approvalRoleGrid = this.FindControl("gridApprovalRoles") as Grid;
                    
                    if (approvalRoleGrid != null)
                    {
                        result += approvalRoleGrid.AddData(sortedDataTable);

                    }
                    else
                    {
		                GridState gridControl = this.GetControlValueContaining("gridApprovalRoles") as GridState;
		                if (gridControl != null)
		                {
			                result += gridControl.AddData(sortedDataTable);
		                }
		                else
		                {
			                result += new Result(this, ResultCodesApplet.NOGridState, ResultSeverity.Error, LoadLocalString("UnabletoGetGridState"));
		                }
                    }
                }
			}
			catch (Exception e)
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, LoadLocalString("BindApprovalRolesFailed"), e);
			}

			return result;
		}
	}
}
