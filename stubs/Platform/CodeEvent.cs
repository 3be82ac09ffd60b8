// Stand-in for the maker's platform: the code event editor, here a plain form that adds a formula
// handler to an event, or renames the handler whose key it is given, and closes.
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Page = Welririx.UI.Web.Controls.Page;

namespace Welririx.EventMaintenance
{
    public class CodeEventApplet : ChildVisualApplet
    {
        private const string OWNER = "owner";
        private const string EVENT = "event";
        private const string HANDLER = "handler";

        public Result InitView(string owner, string eventName, string kind)
        {
            return InitView(owner, eventName, kind, NullDefault.StringDefault, NullDefault.StringDefault);
        }

        public Result InitView(string owner, string eventName, string kind, string code, string handlerKey)
        {
            SaveStateValue(OWNER, owner);
            SaveStateValue(EVENT, eventName);
            SaveStateValue(HANDLER, handlerKey);
            return OpenModalWindow("~/View.axd", 400, 150, "Formula " + eventName);
        }

        internal override void BuildView(Page page, Control form)
        {
            form.Controls.Add(new LiteralControl("Name "));
            form.Controls.Add(new EditBox { ID = "ebHandlerName" });
            form.Controls.Add(new Button { ID = "btnSave", Text = "Save", Rule = "Save" });
        }

        private IEventHandler Handler()
        {
            IEventHandler handler = new EventHandler();
            string key = (string)GetStateValue(HANDLER);
            if (key.Length > 0)
            {
                handler.HandlerKey = Converter.CastToInt(key);
                handler.Load();
            }
            return handler;
        }

        protected internal override Result InitialLoad()
        {
            return SetControlValue("ebHandlerName", Handler().HandlerDisplayName);
        }

        public Result Save()
        {
            IEventHandler handler = Handler();
            handler.HandlerDisplayName = Converter.CastToString(GetControlValue("ebHandlerName"));
            Result result;
            if (handler.HandlerKey > 1)
                result = handler.Update();
            else
            {
                IWelririxEvent owner = WelririxEvent.Find((string)GetStateValue(OWNER), (string)GetStateValue(EVENT));
                if (owner == null)
                    return new Result(this, 1, ResultSeverity.Error, "No event " + GetStateValue(EVENT));
                handler.WelririxEvent.PrimaryKey = owner.PrimaryKey;
                result = handler.Add();
            }
            return result.IsSuccess ? CloseModalView() : result;
        }
    }
}
