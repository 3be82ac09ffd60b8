// Stand-in for the maker's platform: results, conversions, monikers and component creation.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        Warning,
        Error
    }

    /// <summary>
    /// Outcome of an operation. Adding two results keeps the more severe failure (the first of
    /// equal ones) and keeps IsNoDataFound when either side had it.
    /// </summary>
    public class Result
    {
        private readonly bool failed;

        private Result(bool failed, long code, ResultSeverity severity, string description, bool noDataFound)
        {
            this.failed = failed;
            Code = code;
            Severity = severity;
            Description = description;
            IsNoDataFound = noDataFound;
        }

        public Result(object sender, long code, ResultSeverity severity, string description)
            : this(true, code, severity, description, false) { }

        public Result(object sender, long code, ResultSeverity severity, string description, Exception exception)
            : this(true, code, severity, description ?? exception.Message, false) { }

        public Result(long code, ResultSeverity severity, Exception exception)
            : this(true, code, severity, exception.Message, false) { }

        public Result(long code, ResultSeverity severity, string description)
            : this(true, code, severity, description, false) { }

        public static Result Success
        {
            get { return new Result(false, 0, ResultSeverity.Warning, null, false); }
        }

        internal static Result NoDataFound
        {
            get { return new Result(false, 0, ResultSeverity.Warning, null, true); }
        }

        public long Code { get; private set; }
        public string Description { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public bool IsNoDataFound { get; private set; }
        public bool IsSuccess { get { return !failed; } }
        public bool HasFailed { get { return failed; } }

        public static Result operator +(Result left, Result right)
        {
            if (left == null) return right;
            if (right == null) return left;
            bool takeRight = right.failed && (!left.failed || (left.Severity == ResultSeverity.Warning && right.Severity == ResultSeverity.Error));
            Result kept = takeRight ? right : left;
            return new Result(kept.failed, kept.Code, kept.Severity, kept.Description, left.IsNoDataFound || right.IsNoDataFound);
        }
    }

    public static class NullDefault
    {
        public const string StringDefault = "";
        public const int IntDefault = 0;
        public const bool BoolDefault = false;
    }

    public static class Converter
    {
        /// <summary>Null gives the empty string; an enum gives its member name.</summary>
        public static string CastToString(object value)
        {
            return value == null ? NullDefault.StringDefault : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Null and the empty string give 0.</summary>
        public static int CastToInt(object value)
        {
            string text = CastToString(value);
            return text.Length == 0 ? NullDefault.IntDefault : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }

    /// <summary>Ordering helper for Load(predicate, orderBy): x => x.Amount.Desc() sorts descending.</summary>
    public static class OrderExtensions
    {
        public static object Desc<T>(this T value)
        {
            return new Descending(value);
        }

        private class Descending : IComparable
        {
            private readonly object value;

            public Descending(object value) { this.value = value; }

            public int CompareTo(object other)
            {
                return Comparer.Default.Compare(((Descending)other).value, value);
            }
        }
    }

    /// <summary>A moniker is "Product.Family.Component", e.g. "Welririx.Billing.ApprovalGroup".</summary>
    public static class Moniker
    {
        public static string GetFamilyName(string moniker)
        {
            string[] parts = moniker.Split('.');
            return parts.Length > 1 ? parts[parts.Length - 2] : NullDefault.StringDefault;
        }

        public static string GetCompName(string moniker)
        {
            return moniker.Substring(moniker.LastIndexOf('.') + 1);
        }
    }

    /// <summary>Creates components and applets by interface or by full type name.</summary>
    public static class ServerApplication
    {
        public static T NewComponent<T>()
        {
            return (T)Create(typeof(T));
        }

        public static T NewComponent<T>(Security.User user)
        {
            return NewComponent<T>();
        }

        public static object NewComponent(string moniker, object context, Security.User user)
        {
            return Activator.CreateInstance(FindType(moniker));
        }

        internal static object Create(Type type)
        {
            if (type.IsInterface)
                type = Types().First(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t));
            return Activator.CreateInstance(type);
        }

        internal static Type FindType(string fullName)
        {
            return Types().First(t => t.FullName == fullName);
        }

        private static Type[] types;

        private static Type[] Types()
        {
            if (types == null)
                types = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                    .Where(a => a.GetName().Name.StartsWith("Welririx"))
                    .SelectMany(a => a.GetTypes()).ToArray();
            return types;
        }
    }
}
