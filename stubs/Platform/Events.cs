// Stand-in for the maker's platform: events of business objects, their formula handlers, and
// the check of a typed formula name.
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core
{
    public interface IEventHandler : IComponent
    {
        int HandlerKey { get; set; }
        string HandlerDisplayName { get; set; }
        IWelririxEvent WelririxEvent { get; }
        Result Load();
        Result Add();
        Result Update();
        Result Delete();
        Result BeginTransaction();
        Result CommitTransaction();
        Result RollBackTransaction();
    }

    public class EventHandler : BusinessComponent<IEventHandler>, IEventHandler
    {
        public EventHandler() : base("HandlerKey") { }

        public int HandlerKey { get; set; }
        public string HandlerDisplayName { get; set; }
        public IWelririxEvent WelririxEvent { get { return Reference<IWelririxEvent>(); } }
    }

    public interface IEventHandlerCollection : IComponent, IEnumerable<IEventHandler>
    {
        Result Load();
    }

    public class EventHandlerCollection : BusinessCollection<IEventHandler>, IEventHandlerCollection
    {
    }

    public interface IWelririxEvent : IComponent
    {
        string ProductFamilyName { get; set; }
        string BusinessObjectName { get; set; }
        string Name { get; set; }
        IEventHandlerCollection AssociatedEvents { get; }
        Result Load();
    }

    public class WelririxEvent : BusinessComponent<IWelririxEvent>, IWelririxEvent
    {
        public int WelririxEventKey { get; set; }
        public string ProductFamilyName { get; set; }
        public string BusinessObjectName { get; set; }
        public string Name { get; set; }
        public IEventHandlerCollection AssociatedEvents { get { return Reference<IEventHandlerCollection>(); } }

        /// <summary>Loads the event by family, business object and name, with its handlers.</summary>
        public new Result Load()
        {
            string family = ProductFamilyName, businessObject = BusinessObjectName, name = Name;
            return Load(x => x.ProductFamilyName == family && x.BusinessObjectName == businessObject && x.Name == name);
        }

        internal static IWelririxEvent Find(string ownerMoniker, string eventName)
        {
            IWelririxEvent found = new WelririxEvent();
            found.ProductFamilyName = Moniker.GetFamilyName(ownerMoniker);
            found.BusinessObjectName = Moniker.GetCompName(ownerMoniker);
            found.Name = eventName;
            return found.Load().IsNoDataFound ? null : found;
        }
    }

    public class AppletUtilities
    {
        /// <summary>
        /// Gives the key and name of the handler of that event on that owner whose name is
        /// formulaName, or key 1 when there is none. Fails when the event does not exist.
        /// </summary>
        public Result ValidateFormula(Security.User user, string ownerMoniker, string eventName, string formulaName,
                                      out int handlerKey, out string handlerDisplayName)
        {
            handlerKey = 1;
            handlerDisplayName = NullDefault.StringDefault;
            IWelririxEvent found = WelririxEvent.Find(ownerMoniker, eventName);
            if (found == null)
                return new Result(this, 1, ResultSeverity.Error, "No event " + ownerMoniker + "." + eventName);
            IEventHandler handler = found.AssociatedEvents.FirstOrDefault(h => h.HandlerDisplayName == formulaName);
            if (handler != null)
            {
                handlerKey = handler.HandlerKey;
                handlerDisplayName = handler.HandlerDisplayName;
            }
            return Result.Success;
        }
    }
}
