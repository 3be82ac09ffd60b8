/*
 * Modal popup that lists the event handlers attached to one event of an owner component, and lets
 * the user add, edit, delete or pick one. The InitView overloads open the window and record the
 * owner moniker, the event name, a selected ident and three access IDs in applet state.
 * InitialLoad reads these back, loads the event and fills the page's CalcGrid with one display
 * name and handler key per handler. Adding and editing launch the event-code child applet with
 * OnRefreshGrid as the callback, and OnRefreshGrid reloads the handlers into the grid state.
 * OnNavSelect closes the window and hands the grid state back to the caller.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Core.Data.Typed;

namespace Welririx.Billing
{
    public class SetupAdvancedApprovalFormulaPopupApplet : ChildVisualApplet
    {
        /// <summary>
        /// These keys carry the opening parameters from InitView into InitialLoad and the action
        /// handlers; CleanUpStateSettings clears all six.
        /// </summary>
        private const string STATEKEY_OWNER = "owner";
        private const string STATEKEY_EVENTNAME = "event";
        private const string STATEKEY_SELECTEDIDENT = "selIdent";
        private const string STATEKEY_ADDACCESS = "AddAccess";
        private const string STATEKEY_UPDACCESS = "UpdAccess";
        private const string STATEKEY_DELACCESS = "DelAccess";

        /// <summary>
        /// This is the page shown in the modal window; each OpenModalWindow call below opens it at
        /// 600 by 286.
        /// </summary>
        protected override string PageUrl
        {
            get { return this.PagePath + "/SetupAdvancedApprovalFormulaPopup.aspx"; }
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            this.ClearStateValue(STATEKEY_OWNER);
            this.ClearStateValue(STATEKEY_EVENTNAME);
            this.ClearStateValue(STATEKEY_SELECTEDIDENT);
            this.ClearStateValue(STATEKEY_ADDACCESS);
            this.ClearStateValue(STATEKEY_UPDACCESS);
            this.ClearStateValue(STATEKEY_DELACCESS);
        }

        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues (); // call base class
            return result;
        }

        /// <summary>
        /// Opens the popup only if base.InitView succeeded. Because bUseTitle is false, the window
        /// gets the fixed "Formula Popup" title.
        /// </summary>
        public Result InitView(string owner, string evtName)
        {
            Result result = Result.Success;
            result += base.InitView(); // call base class

            if (result.IsSuccess)
            {
                // The access IDs are saved as 0, the values OnFormulaPopup passes.
                result += InitView(false, owner, evtName, -1, "", 0, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Unlike the two-argument overload, this one skips base.InitView and shows the caller's
        /// title.
        /// </summary>
        public Result InitView(string owner, string evtName, string sPopupTitle)
        {
            return InitView(true, owner, evtName, -1, sPopupTitle, 0, 0, 0);
        }

        /// <summary>
        /// Saves the access IDs under the STATEKEY_*ACCESS keys, then opens the popup with the given
        /// title.
        /// </summary>
        public Result InitView(string owner, string evtName, string sPopupTitle,
            int nAddAccess, int nUpdAccess, int nDelAccess)
        {
            Result result = Result.Success;
            SaveStateValue(STATEKEY_ADDACCESS, nAddAccess);
            SaveStateValue(STATEKEY_UPDACCESS, nUpdAccess);
            SaveStateValue(STATEKEY_DELACCESS, nDelAccess);
            result = InitView(true, owner, evtName, -1, sPopupTitle);
            return result;
        }

        /// <summary>
        /// Stores the owner, event and ident but none of the access IDs. A caller that reaches this
        /// overload directly must therefore store the three access values itself before InitialLoad
        /// reads them.
        /// </summary>
        public Result InitView(bool bUseTitle, string owner, string evtName, 
            int selectedIdent, string sPopupTitle)
        {
            Result result = Result.Success;
            try
            {
                // The window opens before any state is saved. If OpenModalWindow throws, none of
                // the three values is stored and the error box opens instead.
                if (bUseTitle)
                    result = this.OpenModalWindow(this.PageUrl,600, 286, sPopupTitle);
                else
                    result = this.OpenModalWindow(this.PageUrl,600, 286, "Formula Popup");

                this.SaveStateValue(STATEKEY_OWNER, owner);
                this.SaveStateValue(STATEKEY_EVENTNAME, evtName);
                this.SaveStateValue(STATEKEY_SELECTEDIDENT, selectedIdent);
            }
            catch (Exception ex)
            {
                base.OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Same as the five-argument overload, but it also records the three access IDs, so it
        /// leaves every value that InitialLoad reads in state.
        /// </summary>
        public Result InitView(bool bUseTitle, string owner, string evtName,
            int selectedIdent, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess)
        {
            Result result = Result.Success;
            try
            {
                if (bUseTitle)
                    result = this.OpenModalWindow(this.PageUrl, 600, 286, sPopupTitle);
                else
                    result = this.OpenModalWindow(this.PageUrl, 600, 286, "Formula Popup");

                this.SaveStateValue(STATEKEY_OWNER, owner);
                this.SaveStateValue(STATEKEY_EVENTNAME, evtName);
                this.SaveStateValue(STATEKEY_SELECTEDIDENT, selectedIdent);
                this.SaveStateValue(STATEKEY_ADDACCESS, nAddAccess);
                this.SaveStateValue(STATEKEY_UPDACCESS, nUpdAccess);
                this.SaveStateValue(STATEKEY_DELACCESS, nDelAccess);
            }
            catch (Exception ex)
            {
                base.OpenErrorBox(ex);
            }
            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            string owner = (string)GetStateValue(STATEKEY_OWNER);
            string evtName = (string)GetStateValue(STATEKEY_EVENTNAME);
            // Every opening path stores the ident and all three access values first, so these
            // unboxing casts hold.
            int selIdent = (int)GetStateValue(STATEKEY_SELECTEDIDENT);
            int nAddAccess = (int)GetStateValue(STATEKEY_ADDACCESS);
            int nUpdAccess = (int)GetStateValue(STATEKEY_UPDACCESS);
            int nDelAccess = (int)GetStateValue(STATEKEY_DELACCESS);

            // Page is cast to the popup page class so its CalcGrid can be reached through
            // SelectionGrid.
            SetupAdvancedApprovalFormulaPopup page = Page as SetupAdvancedApprovalFormulaPopup;
            System.Data.DataTable dtbl = new System.Data.DataTable();
            dtbl.Columns.Add("dispName");
            dtbl.Columns.Add("intName");

            // The owner is a moniker. Moniker splits it into the product family and component
            // names, which together with the event name identify the event to load.
            IWelririxEvent ev = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, base.CurrentUser);
            ev.ProductFamilyName = Moniker.GetFamilyName(owner);
            ev.BusinessObjectName = Moniker.GetCompName(owner);
            ev.Name = evtName;

            result = ev.Load();

            // If the event fails to load, the grid receives no rows and the failed result is
            // returned.
            if (result.IsSuccess)
            {
                IEventHandlerCollection events = ev.AssociatedEvents;
                foreach (IEventHandler evHan in events)
                {
                    System.Data.DataRow newDataRow = dtbl.NewRow();
                    newDataRow["intName"] = evHan.HandlerKey;
                    newDataRow["dispName"] =  evHan.HandlerDisplayName;
                    dtbl.Rows.Add(newDataRow);
                }
                page.SelectionGrid.AddData(dtbl);
                // With intName as the key column, grid keys are handler keys; OnDeleteFormula
                // parses them back to int. The three access IDs taken from state then go to the
                // grid's add, edit and delete settings.
                page.SelectionGrid.KeyColumn = "intName";
                page.SelectionGrid.AddAccessID = nAddAccess;
                page.SelectionGrid.EditAccessID = nUpdAccess;
                page.SelectionGrid.DeleteAccessID = nDelAccess;

            }
            return result;
        }

        /// <summary>
        /// Opens the event-code applet for the given method of this owner's event. The extra empty
        /// string and the method name are what set this call apart from OnAddFormula's
        /// three-argument call. When the child closes, OnRefreshGrid reloads the list.
        /// </summary>
        public Result OnEditFormula(string methodName)
        {
            Result result = Result.Success;

            string owner = (string)GetStateValue(STATEKEY_OWNER);
            string eventName = (string)GetStateValue(STATEKEY_EVENTNAME);

            result = this.CallChildApplet("Welririx.EventMaintenance.CodeEventApplet",
                new Welririx.UI.Web.Events.EventDelegate(OnRefreshGrid),
                    new object[] { owner, eventName, "component","", methodName});

            return result;
        }

        public Result OnAddFormula()
        {
            Result result = Result.Success;

            string owner = (string)GetStateValue(STATEKEY_OWNER);
            string eventName = (string)GetStateValue(STATEKEY_EVENTNAME);

            result = this.CallChildApplet("Welririx.EventMaintenance.CodeEventApplet",
                new Welririx.UI.Web.Events.EventDelegate(OnRefreshGrid),
                    new object[] { owner, eventName, "component" });

            return result;
        }

        /// <summary>
        /// Closes the popup and returns the grid's current state, including its selection, to
        /// whoever opened it.
        /// </summary>
        public Result OnNavSelect()
        {
            GridState gs = (GridState)GetControlValue("CalcGrid");

            return base.CloseModalView(gs);
        }

        /// <summary>
        /// Deletes only the handler whose key comes first in the grid's DeletedKeys. For example, a
        /// first key of "42" loads handler 42. It is then deleted inside its own transaction, which
        /// is committed when both the begin and the delete succeed and rolled back otherwise. If
        /// the load fails, nothing is deleted and that result is returned.
        /// </summary>
        public Result OnDeleteFormula()
        {
            GridState gStateCalcGrid = (GridState)GetControlValue("CalcGrid");

            int handlerKey = int.Parse(Converter.CastToString(gStateCalcGrid.DeletedKeys[0]));
            IEventHandler ev = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", null, base.CurrentUser);
            ev.HandlerKey = handlerKey;
            Result result = ev.Load();
            if (result.IsSuccess)
            {
                result += ev.BeginTransaction();
                if (result.IsSuccess)
                    result += ev.Delete();
                if (result.IsSuccess)
                    ev.CommitTransaction();
                else
                    ev.RollBackTransaction();
            }
            return result;
        }

        /// <summary>
        /// Runs when a child code applet closes. It builds the same two-column table as
        /// InitialLoad, but it calls AssociatedEvents.Load first so handlers added or changed in
        /// the child are listed. The rows are written into the CalcGrid state read from the control
        /// rather than through the page. If the event fails to load, an empty table is still passed
        /// to AddData.
        /// </summary>
        public Result OnRefreshGrid(params object[] parms)
        {
            Result result = Result.Success;

            string owner = (string)GetStateValue(STATEKEY_OWNER);
            string evtName = (string)GetStateValue(STATEKEY_EVENTNAME);

            GridState gStateCalcGrid = (GridState)GetControlValue("CalcGrid");

            System.Data.DataTable dtbl = new System.Data.DataTable();
            dtbl.Columns.Add("dispName");
            dtbl.Columns.Add("intName");

            IWelririxEvent ev = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, base.CurrentUser);
            ev.ProductFamilyName = Moniker.GetFamilyName(owner);
            ev.BusinessObjectName = Moniker.GetCompName(owner);
            ev.Name = evtName;

            result = ev.Load();
            if (result.IsSuccess)
            {
                ev.AssociatedEvents.Load();
                IEventHandlerCollection events = ev.AssociatedEvents;
                foreach (IEventHandler evHan in events)
                {
                    System.Data.DataRow newDataRow = dtbl.NewRow();
                    newDataRow["intName"] = evHan.HandlerKey;
                    newDataRow["dispName"] =  evHan.HandlerDisplayName;
                    dtbl.Rows.Add(newDataRow);
                }
            }

            gStateCalcGrid.AddData(dtbl,false);

            return result;
        }
    }
} // namespace Welririx.Billing
