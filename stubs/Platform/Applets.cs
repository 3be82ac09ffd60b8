// Stand-in for the maker's platform: applets, their state in the session, their views (a stack
// of frames, the top one shown), child applets and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Messaging;
using Welririx.Core.Security;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>One view shown for an applet; its control state lives here between requests.</summary>
    internal class Frame
    {
        public int Id;
        public string ContextId;
        public string Url;
        public string Title;
        public bool Modal;
        public bool Loaded;
        public readonly List<KeyValuePair<string, string>> Swaps = new List<KeyValuePair<string, string>>();
        public readonly Hashtable Values = new Hashtable();
        public readonly Hashtable Attributes = new Hashtable();
        public readonly Hashtable Models = new Hashtable();
        public readonly List<object[]> Pending = new List<object[]>();

        public string BrowserUrl
        {
            get { return VirtualPathUtility.ToAbsolute(Url) + "?f=" + Id; }
        }
    }

    /// <summary>What lasts of an applet between requests; the applet object itself is made anew.</summary>
    internal class AppletContext
    {
        public string Id;
        public Type Type;
        public string ParentId;
        public string Callback;
        public readonly Hashtable State = new Hashtable();
        public readonly CompList CompList = new CompList();
    }

    internal class Message
    {
        public string Text;
        public bool YesNo;
    }

    /// <summary>The session's applets and the stack of their views.</summary>
    internal class Desk
    {
        private const string KEY = "Welririx.Desk";
        public readonly List<Frame> Frames = new List<Frame>();
        public readonly Dictionary<string, AppletContext> Applets = new Dictionary<string, AppletContext>();
        public readonly List<Message> Messages = new List<Message>();
        public readonly Hashtable Validation = new Hashtable();
        private int next;

        public static Desk Current
        {
            get
            {
                Desk desk = HttpContext.Current.Session[KEY] as Desk;
                if (desk == null)
                    HttpContext.Current.Session[KEY] = desk = new Desk();
                return desk;
            }
        }

        public static Desk Reset()
        {
            HttpContext.Current.Session[KEY] = new Desk();
            return Current;
        }

        public Frame Top
        {
            get { return Frames.LastOrDefault(); }
        }

        public Frame TopOf(string contextId)
        {
            return Frames.LastOrDefault(f => f.ContextId == contextId);
        }

        public Frame Push(string contextId, string url, string title, bool modal)
        {
            Frame frame = new Frame { Id = ++next, ContextId = contextId, Url = url.Replace('\\', '/'), Title = title, Modal = modal };
            Frames.Add(frame);
            return frame;
        }

        public VisualApplet Create(Type type, string parentId, string callback)
        {
            AppletContext context = new AppletContext { Id = "A" + (++next), Type = type, ParentId = parentId, Callback = callback };
            Applets[context.Id] = context;
            VisualApplet applet = Instance(context.Id);
            applet.SetDefaultValues();
            return applet;
        }

        /// <summary>The applet object of this request for a context.</summary>
        public VisualApplet Instance(string contextId)
        {
            Dictionary<string, VisualApplet> made = HttpContext.Current.Items[KEY] as Dictionary<string, VisualApplet>;
            if (made == null)
                HttpContext.Current.Items[KEY] = made = new Dictionary<string, VisualApplet>();
            VisualApplet applet;
            if (!made.TryGetValue(contextId, out applet))
            {
                applet = (VisualApplet)Activator.CreateInstance(Applets[contextId].Type);
                applet.Context = Applets[contextId];
                made[contextId] = applet;
            }
            return applet;
        }
    }

    /// <summary>Calls a public method of an applet that returns Result, fitting the arguments.</summary>
    internal static class Rules
    {
        /// <summary>A rule gets the rule parameter when it takes one (params object[] or a string).</summary>
        public static Result Rule(object target, string name, string parameter)
        {
            bool takesParameter = target.GetType().GetMethods().Any(m => m.Name == name && m.GetParameters().Length == 1
                && (m.GetParameters()[0].ParameterType == typeof(object[]) || m.GetParameters()[0].ParameterType == typeof(string)));
            return Invoke(target, name, takesParameter ? new object[] { parameter } : new object[0]);
        }

        public static Result Invoke(object target, string name, object[] args)
        {
            foreach (MethodInfo method in target.GetType().GetMethods().Where(m => m.Name == name && m.ReturnType == typeof(Result)).OrderBy(m => m.GetParameters().Length))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]))
                    return (Result)method.Invoke(target, new object[] { args });
                if (parameters.Length == args.Length && parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    return (Result)method.Invoke(target, args);
            }
            return new Result(target, 1, ResultSeverity.Error, "No rule " + name + " for " + args.Length + " arguments");
        }
    }

    /// <summary>Reads App_Data/Strings.txt, one "key=text" a line; a missing key shows itself.</summary>
    internal static class LocalStrings
    {
        private static Dictionary<string, string> strings;

        public static string Get(string key)
        {
            if (strings == null)
                strings = File.ReadAllLines(HostingEnvironment.MapPath("~/App_Data/Strings.txt"))
                    .Where(line => line.Contains("=")).ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
            string text;
            return strings.TryGetValue(key, out text) ? text : key;
        }
    }

    public class CompList
    {
        private readonly Dictionary<string, IComponent> items = new Dictionary<string, IComponent>();

        public IComponent GetByID(string id)
        {
            IComponent component;
            items.TryGetValue(id, out component);
            return component;
        }

        public void Add(IComponent component, string id)
        {
            items[id] = component;
        }
    }

    public class VContext
    {
        private readonly VisualApplet applet;

        internal VContext(VisualApplet applet) { this.applet = applet; }

        public string InstanceId { get { return applet.Context.Id; } }

        /// <summary>The decorated name of the control that raised the rule.</summary>
        public string SourceID { get { return applet.Page == null ? null : applet.Page.SourceId; } }

        public HttpSessionState Session { get { return HttpContext.Current.Session; } }

        /// <summary>The values of the controls of the view, by decorated name.</summary>
        public Hashtable ControlValues { get { return applet.Page == null ? new Hashtable() : applet.Page.ControlValues; } }
    }

    public abstract class VisualApplet
    {
        private static readonly User localUser = new User();
        internal AppletContext Context;
        private VContext vcontext;

        public VContext VContext { get { return vcontext ?? (vcontext = new VContext(this)); } }
        public User CurrentUser { get { return localUser; } }
        public Page Page { get { return HttpContext.Current.Handler as Page; } }
        public CompList CompList { get { return Context.CompList; } }
        public string DefaultTitle { get; set; }

        /// <summary>The folder of the applet's views: "~/" and the family of its moniker.</summary>
        public string PagePath
        {
            get { return "~/" + Moniker.GetFamilyName(GetType().FullName); }
        }

        private Desk Desk { get { return Desk.Current; } }

        protected internal virtual string PageUrl { get { return null; } }

        protected internal virtual Result SetDefaultValues() { return Result.Success; }

        protected internal virtual void CleanUpStateSettings() { Context.State.Clear(); }

        public virtual Result InitView() { return SetViewPage(PageUrl); }

        protected internal virtual Result InitialLoad() { return Result.Success; }

        /// <summary>Runs when a user control is swapped into the named container.</summary>
        protected internal virtual Result InitialLoad(string control) { return Result.Success; }

        /// <summary>Builds the view of an applet whose page is made in code (View.axd).</summary>
        internal virtual void BuildView(Page page, Control form) { }

        public void SaveStateValue(string key, object value) { Context.State[key] = value; }
        public object GetStateValue(string key) { return Context.State[key]; }
        public void ClearStateValue(string key) { Context.State.Remove(key); }

        public T NewComponent<T>() { return ServerApplication.NewComponent<T>(); }
        public T NewComponent<T>(User user) { return ServerApplication.NewComponent<T>(); }
        public object NewComponent(string moniker, User user) { return ServerApplication.NewComponent(moniker, null, user); }

        public Control FindControl(string id) { return Page == null ? null : Page.Find(id); }

        public string GetDecoratedName(string id) { return Page == null ? null : Page.Decorated(id); }

        public object GetControlValue(string id)
        {
            Hashtable values = VContext.ControlValues;
            return values.ContainsKey(id) ? values[id] : values[GetDecoratedName(id) ?? id];
        }

        public object GetControlValueContaining(string part)
        {
            Hashtable values = VContext.ControlValues;
            if (values.ContainsKey(part))
                return values[part];
            foreach (DictionaryEntry entry in values)
                if (((string)entry.Key).Contains(part))
                    return entry.Value;
            return null;
        }

        public T GetControlValueContaining<T>(string part)
        {
            string value = Converter.CastToString(GetControlValueContaining(part));
            return value.Length == 0 ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public Result SetControlValue(string id, string value)
        {
            Page.SetValue(GetDecoratedName(id) ?? id, value);
            return Result.Success;
        }

        public Result EnableControl(string id, bool enabled)
        {
            Page.Frame.Attributes[(GetDecoratedName(id) ?? id) + "|Enabled"] = enabled;
            return Result.Success;
        }

        public Result SwapView(string container, string url)
        {
            string key = Page.Swap(container, url.Replace('\\', '/'));
            return key == null ? Result.Success : InitialLoad(key);
        }

        /// <summary>False when a posted value did not fit its bound property.</summary>
        public bool ValidatePageControls()
        {
            return Page.Errors.Count == 0;
        }

        private Frame OwnView
        {
            get { return Desk.Frames.FirstOrDefault(f => f.ContextId == Context.Id && !f.Modal); }
        }

        /// <summary>Sets the applet's own (non-modal) view.</summary>
        public Result SetViewPage(string url)
        {
            if (OwnView == null)
                Desk.Push(Context.Id, url, null, false);
            else
                OwnView.Url = url;
            return Result.Success;
        }

        public Result SetViewTabTitle(string title)
        {
            OwnView.Title = title;
            return Result.Success;
        }

        public Result OpenModalWindow(string url, int width, int height, string title)
        {
            Desk.Push(Context.Id, url, title, true);
            return Result.Success;
        }

        /// <summary>Closes the applet's modal view and runs the rule on the view below it.</summary>
        public Result CloseModalView(string rule)
        {
            Desk.Frames.Remove(Desk.TopOf(Context.Id));
            Frame below = Desk.TopOf(Context.Id);
            if (below != null)
                below.Pending.Add(new object[] { Context.Id, rule, new object[0] });
            return Result.Success;
        }

        /// <summary>Closes a child applet and hands the values to its parent's callback.</summary>
        public Result CloseModalView(params object[] values)
        {
            Desk.Frames.RemoveAll(f => f.ContextId == Context.Id);
            Frame parent = Context.ParentId == null ? null : Desk.TopOf(Context.ParentId);
            if (parent != null)
                parent.Pending.Add(new object[] { Context.ParentId, Context.Callback, values });
            End();
            return Result.Success;
        }

        /// <summary>Ends the applet: its state is cleaned up and it leaves the session.</summary>
        internal void End()
        {
            CleanUpStateSettings();
            Desk.Applets.Remove(Context.Id);
        }

        public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
        {
            VisualApplet child = Desk.Create(ServerApplication.FindType(moniker), Context.Id, callback.Method.Name);
            return Rules.Invoke(child, "InitView", args);
        }

        public Result OpenMessageBox(string message)
        {
            return OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK);
        }

        public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type)
        {
            return Page.AddCommand(new CmdShowMessageBox(message, type));
        }

        public Result OpenErrorBox(Exception exception)
        {
            return OpenMessageBox(exception.Message);
        }

        public string LoadLocalString(string key)
        {
            return LocalStrings.Get(key);
        }
    }

    /// <summary>An applet opened by another through CallChildApplet.</summary>
    public abstract class ChildVisualApplet : VisualApplet
    {
    }
}
