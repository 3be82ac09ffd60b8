// Stand-in for the maker's platform: the business component base, which maps a component's
// properties to the columns of its table in the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Welririx.Core.Data.Typed;

namespace Welririx.Core.Business
{
    public interface IComponent
    {
        int PrimaryKey { get; set; }
        Result LoadByKey();
        Result Clear();
    }

    /// <summary>
    /// A component is a row of the table named like its class. A property named like a column
    /// holds its value; a component-typed property is a reference whose key the column holds; a
    /// collection-typed property holds the rows of another table whose column named like this
    /// table holds this key. Loading fills references one step deep.
    /// </summary>
    public abstract class BusinessComponent : IComponent
    {
        private readonly Dictionary<string, object> references = new Dictionary<string, object>();
        private readonly PropertyInfo key;

        protected BusinessComponent(string keyProperty)
        {
            key = GetType().GetProperty(keyProperty ?? TableName + "Key");
            ResetValues();
        }

        internal string TableName { get { return GetType().Name; } }

        public int PrimaryKey
        {
            get { return (int)key.GetValue(this, null); }
            set { key.SetValue(this, value, null); }
        }

        /// <summary>When set, Add and Update also save the items of the collections.</summary>
        public bool ProcessCollectionsRecursively { get; set; }

        protected T Reference<T>([CallerMemberName] string name = null)
        {
            object value;
            if (!references.TryGetValue(name, out value))
                references[name] = value = ServerApplication.NewComponent<T>();
            return (T)value;
        }

        private DataTable Table { get { return Store.Table(TableName); } }

        private IEnumerable<KeyValuePair<DataColumn, PropertyInfo>> Columns()
        {
            foreach (DataColumn column in Table.Columns)
            {
                PropertyInfo property = GetType().GetProperty(column.ColumnName);
                if (property != null)
                    yield return new KeyValuePair<DataColumn, PropertyInfo>(column, property);
            }
        }

        private IEnumerable<BusinessCollection> Collections()
        {
            return GetType().GetProperties()
                .Where(p => typeof(IComponent).IsAssignableFrom(p.PropertyType) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
                .Select(p => p.GetValue(this, null)).Cast<BusinessCollection>();
        }

        private static bool IsReference(PropertyInfo property)
        {
            return typeof(IComponent).IsAssignableFrom(property.PropertyType);
        }

        /// <summary>Defaults: empty strings, zeros, the first enum member, key 1 ("none").</summary>
        private void ResetValues()
        {
            foreach (KeyValuePair<DataColumn, PropertyInfo> column in Columns())
            {
                Type type = column.Value.PropertyType;
                if (!IsReference(column.Value))
                    column.Value.SetValue(this, type == typeof(string) ? NullDefault.StringDefault : Activator.CreateInstance(type), null);
            }
            PrimaryKey = 1;
        }

        internal void Fill(DataRow row, bool references, bool collections)
        {
            foreach (KeyValuePair<DataColumn, PropertyInfo> column in Columns())
            {
                object value = row[column.Key];
                Type type = column.Value.PropertyType;
                if (IsReference(column.Value))
                {
                    BusinessComponent target = (BusinessComponent)column.Value.GetValue(this, null);
                    target.PrimaryKey = Converter.CastToInt(value);
                    if (references)
                        target.FillByKey(false, false);
                }
                else if (value == DBNull.Value)
                    column.Value.SetValue(this, type == typeof(string) ? NullDefault.StringDefault : Activator.CreateInstance(type), null);
                else
                    column.Value.SetValue(this, type.IsEnum ? Enum.Parse(type, value.ToString()) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
            if (collections)
                foreach (BusinessCollection collection in Collections())
                    collection.LoadChildren(TableName, PrimaryKey);
        }

        private bool FillByKey(bool references, bool collections)
        {
            DataRow row = Table.Rows.Find(PrimaryKey);
            if (row != null)
                Fill(row, references, collections);
            return row != null;
        }

        private void Write(DataRow row)
        {
            foreach (KeyValuePair<DataColumn, PropertyInfo> column in Columns())
            {
                object value = column.Value.GetValue(this, null);
                if (IsReference(column.Value))
                    value = ((IComponent)value).PrimaryKey;
                else if (value is Enum)
                    value = value.ToString();
                row[column.Key] = value;
            }
        }

        private void SaveCollections()
        {
            if (!ProcessCollectionsRecursively)
                return;
            foreach (BusinessCollection collection in Collections())
                foreach (BusinessComponent item in collection.Items)
                {
                    ((IComponent)item.GetType().GetProperty(TableName).GetValue(item, null)).PrimaryKey = PrimaryKey;
                    if (item.PrimaryKey > 1)
                        item.Update();
                    else
                        item.Add();
                }
        }

        private Result Changed()
        {
            return new Result(this, 2018, ResultSeverity.Error, TableName + " " + PrimaryKey + " no longer exists");
        }

        public Result Load()
        {
            return LoadByKey();
        }

        public Result LoadByKey()
        {
            lock (Store.Sync)
                return FillByKey(true, true) ? Result.Success : Result.NoDataFound;
        }

        /// <summary>Resets the values, the references already made and the collections.</summary>
        public Result Clear()
        {
            ResetValues();
            foreach (object reference in references.Values)
                ((IComponent)reference).Clear();
            return Result.Success;
        }

        public Result Add()
        {
            lock (Store.Sync)
            {
                PrimaryKey = Table.Rows.Cast<DataRow>().Select(Store.Key).DefaultIfEmpty(1).Max() + 1;
                DataRow row = Table.NewRow();
                Write(row);
                Table.Rows.Add(row);
                SaveCollections();
                Store.Save();
            }
            return Result.Success;
        }

        public Result Update()
        {
            lock (Store.Sync)
            {
                DataRow row = Table.Rows.Find(PrimaryKey);
                if (row == null)
                    return Changed();
                Write(row);
                SaveCollections();
                Store.Save();
            }
            return Result.Success;
        }

        public Result Delete()
        {
            lock (Store.Sync)
            {
                DataRow row = Table.Rows.Find(PrimaryKey);
                if (row == null)
                    return Changed();
                Table.Rows.Remove(row);
                Store.Save();
            }
            return Result.Success;
        }

        public Result BeginTransaction()
        {
            Store.Begin();
            return Result.Success;
        }

        public Result CommitTransaction()
        {
            Store.Commit();
            return Result.Success;
        }

        public Result RollBackTransaction()
        {
            Store.Rollback();
            return Result.Success;
        }
    }

    public abstract class BusinessComponent<T> : BusinessComponent where T : class
    {
        protected BusinessComponent(string keyProperty = null) : base(keyProperty) { }

        /// <summary>Fills this component from the first row for which the predicate holds.</summary>
        public Result Load(Func<T, bool> predicate)
        {
            lock (Store.Sync)
                foreach (DataRow row in Store.Rows(TableName))
                {
                    BusinessComponent candidate = (BusinessComponent)Activator.CreateInstance(GetType());
                    candidate.Fill(row, true, false);
                    if (predicate(candidate as T))
                    {
                        Fill(row, true, true);
                        return Result.Success;
                    }
                }
            return Result.NoDataFound;
        }
    }

    public abstract class BusinessCollection : IComponent
    {
        internal readonly List<object> Items = new List<object>();
        internal string ParentColumn;
        internal int ParentKey;

        /// <summary>A collection has no key of its own.</summary>
        public int PrimaryKey { get; set; }

        public int Count { get { return Items.Count; } }

        public Result Clear()
        {
            Items.Clear();
            return Result.Success;
        }

        public abstract Result LoadByKey();

        internal void LoadChildren(string parentColumn, int parentKey)
        {
            ParentColumn = parentColumn;
            ParentKey = parentKey;
            LoadByKey();
        }
    }

    /// <summary>Rows of the item's table; a collection loaded as children keeps its parent filter.</summary>
    public class BusinessCollection<T> : BusinessCollection, IEnumerable<T>
    {
        public override Result LoadByKey()
        {
            return Load(null, null);
        }

        public Result Load()
        {
            return Load(null, null);
        }

        public Result Load(Func<T, bool> predicate)
        {
            return Load(predicate, null);
        }

        public Result Load(Func<T, bool> predicate, Func<T, object> orderBy)
        {
            lock (Store.Sync)
            {
                Items.Clear();
                T sample = ServerApplication.NewComponent<T>();
                List<T> found = new List<T>();
                foreach (DataRow row in Store.Rows(((BusinessComponent)(object)sample).TableName))
                {
                    if (ParentColumn != null && Converter.CastToInt(row[ParentColumn]) != ParentKey)
                        continue;
                    T item = ServerApplication.NewComponent<T>();
                    ((BusinessComponent)(object)item).Fill(row, true, false);
                    if (predicate == null || predicate(item))
                        found.Add(item);
                }
                if (orderBy != null)
                    found = found.OrderBy(orderBy, Comparer<object>.Default).ToList();
                Items.AddRange(found.Cast<object>());
                return found.Count == 0 ? Result.NoDataFound : Result.Success;
            }
        }

        public T this[int index]
        {
            get { return (T)Items[index]; }
        }

        public Result Add(T item)
        {
            Items.Add(item);
            return Result.Success;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
