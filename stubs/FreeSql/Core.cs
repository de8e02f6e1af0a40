// Stand-in for FreeSql internals: entity mapping, lambda-to-MySQL translation and command execution over MySql.Data.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using MySql.Data.MySqlClient;

namespace FreeSql
{
    internal class ColumnInfo
    {
        public PropertyInfo Prop;
        public ColumnAttribute Attr;
        public string Name;
        public bool Updatable => Attr.CanUpdate && !Attr.IsPrimary && !Attr.IsIdentity;
        public bool ServerTime => Attr.ServerTime != DateTimeKind.Unspecified;
        /// <summary>
        /// For a ServerTime column this stub writes the client's DateTime.Now, a local time even
        /// when the kind is Utc, whereas FreeSql has the database fill in its own current time (UTC
        /// for Utc).
        /// </summary>
        public object Read(object entity) => ServerTime ? DateTime.Now : Sql.ToDb(Prop.GetValue(entity));
    }

    internal class TableInfo
    {
        static readonly ConcurrentDictionary<Type, TableInfo> cache = new ConcurrentDictionary<Type, TableInfo>();
        public Type Type;
        public string Name;
        public List<ColumnInfo> Columns;
        public List<ColumnInfo> Keys;
        public ColumnInfo Identity;

        public static TableInfo Get(Type type) => cache.GetOrAdd(type, t =>
        {
            var ti = new TableInfo { Type = t, Name = t.GetCustomAttribute<TableAttribute>()?.Name ?? t.Name };
            ti.Columns = (from p in t.GetProperties()
                          let a = p.GetCustomAttribute<ColumnAttribute>()
                          let u = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType
                          where a != null && !a.IsIgnore && (u.IsValueType || u == typeof(string))
                          select new ColumnInfo { Prop = p, Attr = a, Name = a.Name ?? p.Name }).ToList();
            ti.Keys = ti.Columns.Where(c => c.Attr.IsPrimary).ToList();
            ti.Identity = ti.Columns.FirstOrDefault(c => c.Attr.IsIdentity);
            return ti;
        });

        public ColumnInfo Col(string prop) => Columns.FirstOrDefault(c => c.Prop.Name == prop)
            ?? throw new NotSupportedException(Type.Name + "." + prop + " is not a mapped column");

        // Columns that identify a row: the keys, or for a table without keys the non-server-time columns the entity sets (not null or default).
        public IEnumerable<ColumnInfo> MatchColumns(object o) => Keys.Count > 0 ? Keys
            : Columns.Where(c => !c.ServerTime && c.Prop.GetValue(o) is object v && !(c.Prop.PropertyType.IsValueType && v.Equals(Activator.CreateInstance(c.Prop.PropertyType))));

        public string Sel(string alias) => string.Join(", ", Columns.Select(c => alias + ".`" + c.Name + "`"));

        public T Materialize<T>(MySqlDataReader r)
        {
            var o = Activator.CreateInstance<T>();
            for (int i = 0; i < Columns.Count; i++) Columns[i].Prop.SetValue(o, Sql.ToProp(r.GetValue(i), Columns[i].Prop.PropertyType));
            return o;
        }
    }

    // Collects parameter values and translates lambda bodies into SQL text.
    internal class Sql
    {
        public readonly List<object> Values = new List<object>();
        readonly Dictionary<ParameterExpression, (string alias, TableInfo table)> map = new Dictionary<ParameterExpression, (string, TableInfo)>();

        public string Param(object v)
        {
            if (v == null) return "NULL";
            Values.Add(ToDb(v));
            return "@p" + (Values.Count - 1);
        }

        public static object ToDb(object v) => v is Enum ? Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType())) : v;

        public static object ToProp(object v, Type t)
        {
            if (v == null || v is DBNull) return null;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v is DateTime d) return DateTime.SpecifyKind(d, DateTimeKind.Local);
            if (u.IsInstanceOfType(v)) return v;
            if (u.IsEnum) return Enum.ToObject(u, v);
            if (u == typeof(DateTime)) return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (u == typeof(TimeSpan)) return TimeSpan.Parse(v.ToString(), CultureInfo.InvariantCulture);
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        public static TResult Get<TResult>(object v) => ToProp(v, typeof(TResult)) is object o ? (TResult)o : default(TResult);

        public string Lambda(LambdaExpression l, params string[] aliases)
        {
            for (int i = 0; i < l.Parameters.Count; i++) map[l.Parameters[i]] = (aliases?[i], TableInfo.Get(l.Parameters[i].Type));
            return Tr(l.Body);
        }

        public string Column(ColumnInfo c, string alias) => (alias == null ? "" : alias + ".") + "`" + c.Name + "`";

        public string In(string col, IEnumerable values)
        {
            var ps = values.Cast<object>().Select(Param).ToList();
            return ps.Count == 0 ? "1=0" : col + " IN (" + string.Join(",", ps) + ")";
        }

        static Expression Strip(Expression e)
        {
            while (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.Quote)
                || e is MethodCallExpression m && m.Method.Name == "op_Implicit")
                e = e is UnaryExpression ue ? ue.Operand : ((MethodCallExpression)e).Arguments[0];
            return e;
        }

        public static bool UsesParam(Expression e)
        {
            var v = new ParamFinder();
            v.Visit(e);
            return v.Found;
        }

        class ParamFinder : ExpressionVisitor
        {
            public bool Found;
            protected override Expression VisitParameter(ParameterExpression node) { Found = true; return node; }
        }

        // Evaluates a sub-expression that uses no lambda parameter, on the client.
        public static object Eval(Expression e)
        {
            try
            {
                switch (e)
                {
                    case ConstantExpression c: return c.Value;
                    case MemberExpression m:
                        var o = m.Expression == null ? null : Eval(m.Expression);
                        return m.Member is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m.Member).GetValue(o);
                    case MethodCallExpression mc:
                        return mc.Method.Invoke(mc.Object == null ? null : Eval(mc.Object), mc.Arguments.Select(Eval).ToArray());
                    case UnaryExpression u when u.NodeType == ExpressionType.Convert:
                        var v = Eval(u.Operand);
                        if (u.Method != null) return u.Method.Invoke(null, new[] { v });
                        var t = Nullable.GetUnderlyingType(u.Type) ?? u.Type;
                        if (v == null || t.IsInstanceOfType(v)) return v;
                        return t.IsEnum ? Enum.ToObject(t, v) : Convert.ChangeType(v, t);
                }
                return Expression.Lambda(e).Compile().DynamicInvoke();
            }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        // The column a Set lambda writes to: the leftmost column of the expression.
        public ColumnInfo Target(Expression e)
        {
            e = Strip(e);
            while (e is BinaryExpression b) e = Strip(b.Left);
            var m = (MemberExpression)e;
            return map[(ParameterExpression)m.Expression].table.Col(m.Member.Name);
        }

        public string Tr(Expression e)
        {
            if (!UsesParam(e)) return Param(Eval(e));
            e = Strip(e);
            if (e is UnaryExpression u && u.NodeType == ExpressionType.Not) return "NOT (" + Tr(u.Operand) + ")";
            if (e is BinaryExpression b)
            {
                string l = Tr(b.Left), r = Tr(b.Right);
                if (b.NodeType == ExpressionType.Equal || b.NodeType == ExpressionType.NotEqual)
                {
                    var not = b.NodeType == ExpressionType.NotEqual ? " NOT" : "";
                    if (r == "NULL") return "(" + l + " IS" + not + " NULL)";
                    if (l == "NULL") return "(" + r + " IS" + not + " NULL)";
                }
                return "(" + l + " " + Op(b.NodeType) + " " + r + ")";
            }
            if (e is MemberExpression m)
            {
                if (m.Expression is ParameterExpression p)
                {
                    var (alias, table) = map[p];
                    return Column(table.Col(m.Member.Name), alias);
                }
                if (m.Member.Name == "TimeOfDay") return "TIME(" + Tr(m.Expression) + ")";
            }
            if (e is MethodCallExpression c)
            {
                if (c.Method.Name == "Between") return "(" + Tr(c.Arguments[0]) + " BETWEEN " + Tr(c.Arguments[1]) + " AND " + Tr(c.Arguments[2]) + ")";
                if (c.Object != null && c.Object.Type == typeof(string) && c.Arguments.Count == 1)
                {
                    var s = Convert.ToString(Eval(c.Arguments[0])).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                    switch (c.Method.Name)
                    {
                        case "Contains": return "(" + Tr(c.Object) + " LIKE " + Param("%" + s + "%") + ")";
                        case "StartsWith": return "(" + Tr(c.Object) + " LIKE " + Param(s + "%") + ")";
                        case "EndsWith": return "(" + Tr(c.Object) + " LIKE " + Param("%" + s) + ")";
                    }
                }
                if (c.Method.Name == "Contains")
                {
                    var list = c.Object ?? c.Arguments[0];
                    return In(Tr(c.Arguments[c.Arguments.Count - 1]), (IEnumerable)Eval(Strip(list)));
                }
            }
            throw new NotSupportedException("Cannot translate " + e);
        }

        static string Op(ExpressionType t)
        {
            switch (t)
            {
                case ExpressionType.AndAlso: return "AND";
                case ExpressionType.OrElse: return "OR";
                case ExpressionType.Equal: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.Add: case ExpressionType.AddChecked: return "+";
                case ExpressionType.Subtract: case ExpressionType.SubtractChecked: return "-";
                case ExpressionType.Multiply: case ExpressionType.MultiplyChecked: return "*";
                case ExpressionType.Divide: return "/";
                case ExpressionType.Modulo: return "%";
            }
            throw new NotSupportedException("Operator " + t);
        }

        // Entity -> its match columns; key value or list of keys/entities -> primary key IN / OR.
        public string Dynamic(TableInfo t, object dy, bool not, string alias)
        {
            var items = dy is IEnumerable e && !(dy is string) ? e.Cast<object>().ToList() : new List<object> { dy };
            var parts = new List<string>();
            var keys = items.Where(o => !t.Type.IsInstanceOfType(o)).ToList();
            if (keys.Count > 0)
            {
                if (t.Keys.Count != 1) throw new InvalidOperationException(t.Type.Name + " has no single primary key");
                parts.Add(In(Column(t.Keys[0], alias), keys));
            }
            foreach (var o in items.Where(t.Type.IsInstanceOfType))
                parts.Add("(" + string.Join(" AND ", t.MatchColumns(o).Select(c => Column(c, alias) + " = " + Param(c.Prop.GetValue(o)))) + ")");
            var sql = parts.Count == 0 ? "1=0" : "(" + string.Join(" OR ", parts) + ")";
            return not ? "NOT " + sql : sql;
        }

        public string Filter(TableInfo t, DynamicFilterInfo f, string alias)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(f.Field))
            {
                var c = t.Columns.FirstOrDefault(x => string.Equals(x.Prop.Name, f.Field, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException(f.Field + " is not a field of " + t.Type.Name);
                var col = Column(c, alias);
                var type = c.Prop.PropertyType;
                switch (f.Operator)
                {
                    case DynamicFilterOperator.Eq:
                        var v = ToProp(f.Value, type);
                        parts.Add(v == null ? col + " IS NULL" : col + " = " + Param(v));
                        break;
                    case DynamicFilterOperator.In:
                        var list = f.Value is string s ? s.Split(',') : (IEnumerable)f.Value;
                        parts.Add(In(col, list.Cast<object>().Select(x => ToProp(x, type)).ToList()));
                        break;
                    case DynamicFilterOperator.BetweenEnd:
                        var r = Convert.ToString(f.Value, CultureInfo.InvariantCulture).Split(',');
                        parts.Add("(" + col + " >= " + Param(ToProp(r[0], type)) + " AND " + col + " < " + Param(ToProp(r[1], type)) + ")");
                        break;
                }
            }
            foreach (var sub in f.Filters ?? new List<DynamicFilterInfo>())
            {
                var s = Filter(t, sub, alias);
                if (s != null) parts.Add(s);
            }
            return parts.Count == 0 ? null : "(" + string.Join(f.Logic == DynamicFilterLogic.Or ? " OR " : " AND ", parts) + ")";
        }
    }
}
