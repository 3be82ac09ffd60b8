/*
 * Search applet that lists the approval levels of one scheme. InitView stores the scheme key in
 * the session rather than in applet state, then binds the search layout. PerformSearch reads the
 * key back on every search and adds an equality filter on the level's scheme. CleanUpStateSettings
 * removes the key.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System;
using DS = System.Data;

namespace Welririx.Billing
{
    public class SetupAdvancedApprovalLevelPopupApplet : Welririx.Search.SearchApplet
    {
        private const string m_GRIDNAME = "grdApprovalLevel";
        private const string SETTING_SCHEMEKEY = "Schemekey";

        #region Applet


        protected override void CleanUpStateSettings()
        {
            // The key lives in the session, so without this removal it would stay there after the
            // applet is cleaned up.
            this.VContext.Session.Remove(SETTING_SCHEMEKEY);
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Method that initializes the view
        /// </summary>
        public Result InitView(string strSchemekey)
        {
            Result result = Result.Success;
            this.VContext.Session[SETTING_SCHEMEKEY] = strSchemekey;
            result += base.InitView(true,true, 
                this.PagePath + "/SetupAdvancedApprovalLevelPopup.ascx");
            return result;
        }

        /// <summary>
        /// This method clears out edit and search forms.
        /// </summary>
        public override Result ClearForm ()
        {
            Result result = Result.Success;
            result += base.ClearForm ();

            return result;

        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad ();
            return result;
        }

        /// <summary>
        /// Adds the scheme filter to the caller's conditions, or to a new collection when none are
        /// passed.
        /// </summary>
        protected override Result PerformSearch(DBOperativeCollection objwheres, bool substitute)
        {
            Result result = Result.Success;

            // With no key in the session, the filter compares against NullDefault.StringDefault.
            string sSchemeKey = NullDefault.StringDefault;
            if (VContext.Session[SETTING_SCHEMEKEY] != null)
            {
                sSchemeKey = Converter.CastToString(VContext.Session[SETTING_SCHEMEKEY]);
            }
            if (objwheres == null)
            {
                objwheres = new DBOperativeCollection();
            }
            // The scheme condition is added to the caller's collection, or to a new one when null
            // is passed, so it is combined with any conditions passed in. For example,
            // InitView("7") followed by a search gives ApprovalLevel.ApprovalScheme Equal "7" plus
            // the caller's own conditions.
            objwheres.Add(new IDOperativeByCommonID("Billing", "ApprovalLevel.ApprovalScheme",
                ComparisonOperator.Equal, sSchemeKey));

            if (objwheres != null)
            {
                result = base.PerformSearch (objwheres, substitute);
            }

            return result;
        }

        #endregion Applet
    }
}
