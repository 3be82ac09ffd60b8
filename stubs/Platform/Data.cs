// Stand-in for the maker's platform: the database (an in-memory DataSet kept in the data file),
// where conditions by common id ("Table.Column[.Column]"), row counts and the local user.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Welririx.Core.Data.Typed;

namespace Welririx.Core.Security
{
    /// <summary>The one local user; there is no sign-in.</summary>
    public class User
    {
        public Data.DataProvider GetProvider()
        {
            return new Data.DataProvider(Store.Data);
        }
    }
}

namespace Welririx.Core.Data.Typed
{
    /// <summary>
    /// A table per component; the first column is the integer key. Key 1 is the "none" row that a
    /// cleared reference points to: it loads by key, but lists, searches and counts leave it out.
    /// Each change is written back to the data file, except inside a transaction until it commits.
    /// </summary>
    public static class Store
    {
        public static readonly object Sync = new object();
        private static DataSet data;
        private static DataSet copy;

        public static string DataFile
        {
            get { return (AppDomain.CurrentDomain.GetData("DataFile") as string) ?? HostingEnvironment.MapPath("~/App_Data/Billing.xml"); }
        }

        public static DataSet Data
        {
            get
            {
                lock (Sync)
                {
                    if (data == null)
                    {
                        data = new DataSet();
                        data.ReadXml(DataFile, XmlReadMode.ReadSchema);
                        foreach (DataTable table in data.Tables)
                            table.PrimaryKey = new[] { table.Columns[0] };
                    }
                    return data;
                }
            }
        }

        public static DataTable Table(string name)
        {
            return Data.Tables[name];
        }

        public static int Key(DataRow row)
        {
            return Convert.ToInt32(row[0]);
        }

        /// <summary>The rows of a table without its "none" row.</summary>
        public static IEnumerable<DataRow> Rows(string table)
        {
            return Table(table).Rows.Cast<DataRow>().Where(row => Key(row) > 1).ToList();
        }

        /// <summary>Follows a column path; a column named after a table holds that table's key.</summary>
        public static object Resolve(DataRow row, string[] path, int index)
        {
            object value = row[path[index]];
            if (index + 1 == path.Length)
                return value;
            DataRow target = Data.Tables[path[index]].Rows.Find(value);
            return target == null ? null : Resolve(target, path, index + 1);
        }

        public static void Save()
        {
            if (copy == null)
                Data.WriteXml(DataFile, XmlWriteMode.WriteSchema);
        }

        public static void Begin()
        {
            copy = Data.Copy();
        }

        public static void Commit()
        {
            copy = null;
            Save();
        }

        public static void Rollback()
        {
            if (copy != null)
                data = copy;
            copy = null;
        }
    }
}

namespace Welririx.Core.Data
{
    public class DataProvider
    {
        internal DataProvider(DataSet data) { Data = data; }

        internal DataSet Data { get; private set; }
    }

    public enum ComparisonOperator
    {
        Equal,
        Equals,
        Like
    }

    /// <summary>A column by common id, and optionally a condition on it.</summary>
    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string family, string commonId)
            : this(family, commonId, ComparisonOperator.Equal, null) { }

        public IDOperativeByCommonID(string family, string commonId, ComparisonOperator comparison, string value)
        {
            CommonId = commonId;
            Comparison = comparison;
            Value = value;
        }

        public string CommonId { get; private set; }
        public ComparisonOperator Comparison { get; private set; }
        public string Value { get; private set; }

        internal string TableName { get { return CommonId.Split('.')[0]; } }

        /// <summary>Like compares from the start, ignoring case, with % as a wildcard.</summary>
        internal bool Matches(DataRow row)
        {
            string value = Converter.CastToString(Store.Resolve(row, CommonId.Split('.'), 1));
            if (Comparison == ComparisonOperator.Like)
                return Regex.IsMatch(value, "^" + Regex.Escape(Value).Replace("%", ".*"), RegexOptions.IgnoreCase);
            return value == Value;
        }
    }

    public class DBOperativeCollection : List<IDOperativeByCommonID>
    {
        internal IEnumerable<DataRow> Select(string table)
        {
            return Store.Rows(table).Where(row => this.All(where => where.Matches(row)));
        }
    }

    public class CDBSchema
    {
        internal string TableName;
    }

    public class SchemaLoader
    {
        private readonly DataProvider provider;

        public SchemaLoader(DataProvider provider) { this.provider = provider; }

        public Result GenerateSchemaByCommonID(string family, string table, ref CDBSchema schema)
        {
            schema.TableName = null;
            return AddToSchemaByCommonID(family, table, ref schema);
        }

        public Result AddToSchemaByCommonID(string family, string table, ref CDBSchema schema)
        {
            if (!provider.Data.Tables.Contains(table))
                return new Result(this, 1, ResultSeverity.Error, "No table " + family + "." + table);
            schema.TableName = table;
            return Result.Success;
        }
    }

    public class DataSource
    {
        private string table;

        public Result Init(CDBSchema schema, DataProvider provider)
        {
            table = schema.TableName;
            return table == null ? new Result(this, 1, ResultSeverity.Error, "No schema") : Result.Success;
        }

        public Result SelectCount(DBOperativeCollection columns, DBOperativeCollection where, ref int count)
        {
            lock (Store.Sync)
                count = where.Select(table).Count();
            return Result.Success;
        }
    }
}

namespace Welririx.Core.Data.Paging
{
    /// <summary>One page of search results.</summary>
    public class DataTablePager : DataTable
    {
    }
}
