// Stand-in for the FreeSql client surface (Select/Update/Delete/Insert builders, repositories, transactions).
// Builders are mutable: each call changes the builder and returns it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using MySql.Data.MySqlClient;

namespace FreeSql
{
    public class FreeSqlClient
    {
        // The open transaction of the current thread; every call on this thread inside Transaction() uses it.
        [ThreadStatic] static MySqlTransaction tx;
        readonly string connectionString;

        public FreeSqlClient(string connectionString) { this.connectionString = connectionString; }

        public ISelect<T> Select<T>() where T : class => new ISelect<T>(this);
        public ISelect<T> Select<T>(object dywhere) where T : class => new ISelect<T>(this).WhereDynamic(dywhere);
        public ISelect<T1, T2> Select<T1, T2>() where T1 : class where T2 : class => new ISelect<T1, T2>(this);
        public ISelect<T> Queryable<T>() where T : class => new ISelect<T>(this);
        public IUpdate<T> Update<T>() where T : class => new IUpdate<T>(this);
        public IUpdate<T> Update<T>(object dywhere) where T : class => new IUpdate<T>(this).WhereDynamic(dywhere);
        public IDelete<T> Delete<T>() where T : class => new IDelete<T>(this);
        public IDelete<T> Delete<T>(object dywhere) where T : class => new IDelete<T>(this).WhereDynamic(dywhere);
        public IInsert<T> Insert<T>(T source) where T : class => new IInsert<T>(this, source);
        public IBaseRepository<T> GetRepository<T>() where T : class => new IBaseRepository<T>(this);
        public IBaseRepository<T> GetGuidRepository<T>() where T : class => new IBaseRepository<T>(this);

        public void Transaction(Action handler)
        {
            if (tx != null) { handler(); return; }
            using (var conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                tx = conn.BeginTransaction();
                try { handler(); tx.Commit(); }
                catch { tx.Rollback(); throw; }
                finally { tx = null; }
            }
        }

        internal TResult Run<TResult>(string sql, Sql s, Func<MySqlCommand, TResult> run)
        {
            var conn = tx?.Connection ?? new MySqlConnection(connectionString);
            try
            {
                if (tx == null) conn.Open();
                using (var cmd = new MySqlCommand(sql, conn, tx))
                {
                    for (int i = 0; i < s.Values.Count; i++) cmd.Parameters.AddWithValue("@p" + i, s.Values[i]);
                    return run(cmd);
                }
            }
            finally { if (tx == null) conn.Dispose(); }
        }

        internal List<TResult> Rows<TResult>(string sql, Sql s, Func<MySqlDataReader, TResult> read) => Run(sql, s, cmd =>
        {
            var list = new List<TResult>();
            using (var r = cmd.ExecuteReader()) while (r.Read()) list.Add(read(r));
            return list;
        });
    }

    public class ISelect<T> where T : class
    {
        readonly FreeSqlClient db;
        internal readonly Sql S = new Sql();
        internal readonly TableInfo Table = TableInfo.Get(typeof(T));
        internal string From;
        internal readonly List<string> Wheres = new List<string>(), Orders = new List<string>();
        int? limit, offset;
        readonly List<Action<List<T>>> includes = new List<Action<List<T>>>();

        internal ISelect(FreeSqlClient db) { this.db = db; From = "`" + Table.Name + "` a"; }

        public ISelect<T> Where(Expression<Func<T, bool>> exp) { Wheres.Add(S.Lambda(exp, "a")); return this; }
        public ISelect<T> WhereDynamic(object dywhere, bool not = false) { Wheres.Add(S.Dynamic(Table, dywhere, not, "a")); return this; }
        public ISelect<T> WhereDynamicFilter(DynamicFilterInfo filter)
        {
            var w = S.Filter(Table, filter, "a");
            if (w != null) Wheres.Add(w);
            return this;
        }
        public ISelect<T> OrderBy<TMember>(Expression<Func<T, TMember>> column) { Orders.Add(S.Lambda(column, "a")); return this; }
        public ISelect<T> OrderByDescending<TMember>(Expression<Func<T, TMember>> column) { Orders.Add(S.Lambda(column, "a") + " DESC"); return this; }
        public ISelect<T> Count(out long count) { count = Count(); return this; }
        public ISelect<T> Page(int pageNumber, int pageSize) { limit = pageSize; offset = (Math.Max(pageNumber, 1) - 1) * pageSize; return this; }
        public ISelect<T> Take(int limit) { this.limit = limit; return this; }

        // a => a.List (by [Navigate]) or a => a.List.Where(c => c.Fk == a.Key)[.Where(...)], then => extra ops on the child select.
        public ISelect<T> IncludeMany<TNavigate>(Expression<Func<T, IEnumerable<TNavigate>>> navigateSelector, Action<ISelect<TNavigate>> then = null) where TNavigate : class
        {
            var child = new ISelect<TNavigate>(db);
            var body = navigateSelector.Body;
            var outer = navigateSelector.Parameters[0];
            string parentProp = null, childProp = null;
            while (body is MethodCallExpression mc && mc.Method.Name == "Where")
            {
                var pred = (LambdaExpression)mc.Arguments[1];
                foreach (var part in Conjuncts(pred.Body))
                {
                    var b = part as BinaryExpression;
                    MemberExpression l = Member(b?.Left), r = Member(b?.Right);
                    if (b?.NodeType == ExpressionType.Equal && (l?.Expression == outer || r?.Expression == outer))
                    {
                        if (l.Expression == outer) { var t = l; l = r; r = t; }
                        childProp = l.Member.Name; parentProp = r.Member.Name;
                    }
                    else child.Where(Expression.Lambda<Func<TNavigate, bool>>(part, pred.Parameters));
                }
                body = mc.Arguments[0];
            }
            var nav = (System.Reflection.PropertyInfo)((MemberExpression)body).Member;
            if (childProp == null)
            {
                var na = nav.GetCustomAttributes(typeof(NavigateAttribute), true).Cast<NavigateAttribute>().Single();
                if (na.ManyToMany != null) return IncludeManyToMany(nav, na.ManyToMany, child, then);
                childProp = na.Bind;
                parentProp = na.TempPrimary ?? Table.Keys[0].Prop.Name;
            }
            then?.Invoke(child);
            var pp = typeof(T).GetProperty(parentProp);
            var cc = child.Table.Col(childProp);
            includes.Add(list =>
            {
                var keys = list.Select(x => pp.GetValue(x)).Where(v => v != null).ToList();
                var rows = keys.Count == 0 ? new List<TNavigate>() : child.Fetch(child.S.In(child.S.Column(cc, "a"), keys));
                var groups = rows.ToLookup(x => Key(cc.Prop.GetValue(x)));
                foreach (var x in list) nav.SetValue(x, new List<TNavigate>(groups[Key(pp.GetValue(x))]));
            });
            return this;
        }

        // List<TNavigate> through the link table: link.Fk(T) == this.Key and link.Fk(TNavigate) == TNavigate.Key.
        ISelect<T> IncludeManyToMany<TNavigate>(System.Reflection.PropertyInfo nav, Type middle, ISelect<TNavigate> child, Action<ISelect<TNavigate>> then) where TNavigate : class
        {
            var mid = TableInfo.Get(middle);
            Func<Type, ColumnInfo> fk = t => mid.Col(middle.GetProperties().Where(p => p.PropertyType == t)
                .Select(p => p.GetCustomAttributes(typeof(NavigateAttribute), true).Cast<NavigateAttribute>().Single().Bind).Single());
            ColumnInfo left = fk(typeof(T)), right = fk(typeof(TNavigate)), pk = Table.Keys[0], ck = child.Table.Keys[0];
            then?.Invoke(child);
            includes.Add(list =>
            {
                var keys = list.Select(x => pk.Prop.GetValue(x)).ToList();
                var s = new Sql();
                var links = keys.Count == 0 ? new List<(string, object)>() : db.Rows("SELECT " + s.Column(left, null) + ", " + s.Column(right, null)
                    + " FROM `" + mid.Name + "` WHERE " + s.In(s.Column(left, null), keys), s, r => (Key(r.GetValue(0)), r.GetValue(1)));
                var rows = links.Count == 0 ? new List<TNavigate>() : child.Fetch(child.S.In(child.S.Column(ck, "a"), links.Select(l => l.Item2).ToList()));
                var byKey = rows.ToDictionary(x => Key(ck.Prop.GetValue(x)));
                var groups = links.Where(l => byKey.ContainsKey(Key(l.Item2))).ToLookup(l => l.Item1, l => byKey[Key(l.Item2)]);
                foreach (var x in list) nav.SetValue(x, new List<TNavigate>(groups[Key(pk.Prop.GetValue(x))]));
            });
            return this;
        }

        // a => a.Obj with [Navigate("Fk")]: this.Fk == Obj.Key.
        public ISelect<T> Include<TNavigate>(Expression<Func<T, TNavigate>> navigateSelector) where TNavigate : class
        {
            var nav = (System.Reflection.PropertyInfo)((MemberExpression)navigateSelector.Body).Member;
            var na = nav.GetCustomAttributes(typeof(NavigateAttribute), true).Cast<NavigateAttribute>().Single();
            var fk = typeof(T).GetProperty(na.Bind);
            var child = new ISelect<TNavigate>(db);
            var key = na.TempPrimary == null ? child.Table.Keys[0] : child.Table.Col(na.TempPrimary);
            includes.Add(list =>
            {
                var keys = list.Select(x => fk.GetValue(x)).Where(v => v != null).ToList();
                var rows = keys.Count == 0 ? new List<TNavigate>() : child.Fetch(child.S.In(child.S.Column(key, "a"), keys));
                var byKey = rows.GroupBy(x => Key(key.Prop.GetValue(x))).ToDictionary(g => g.Key, g => g.First());
                foreach (var x in list) nav.SetValue(x, byKey.TryGetValue(Key(fk.GetValue(x)), out var o) ? o : null);
            });
            return this;
        }

        static string Key(object v) => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        static MemberExpression Member(Expression e) => (e is UnaryExpression u ? u.Operand : e) as MemberExpression;
        static IEnumerable<Expression> Conjuncts(Expression e) => e is BinaryExpression b && b.NodeType == ExpressionType.AndAlso ? Conjuncts(b.Left).Concat(Conjuncts(b.Right)) : new[] { e };

        string Sql(string columns, int? take, bool ordered = true)
        {
            var sql = "SELECT " + columns + " FROM " + From + (Wheres.Count > 0 ? " WHERE " + string.Join(" AND ", Wheres) : "");
            if (ordered && Orders.Count > 0) sql += " ORDER BY " + string.Join(", ", Orders);
            if (take != null) sql += " LIMIT " + take + (offset > 0 ? " OFFSET " + offset : "");
            return sql;
        }

        internal List<T> Fetch(string extraWhere, int? take = null)
        {
            if (extraWhere != null) Wheres.Add(extraWhere);
            try
            {
                var list = db.Rows(Sql(Table.Sel("a"), take ?? limit), S, r => Table.Materialize<T>(r));
                if (list.Count > 0) foreach (var inc in includes) inc(list);
                return list;
            }
            finally { if (extraWhere != null) Wheres.RemoveAt(Wheres.Count - 1); }
        }

        public List<T> ToList() => Fetch(null);
        /// <summary>
        /// This stub reads only the first column of each row, so a selector that builds an
        /// anonymous type or a DTO from several columns cannot be filled here. FreeSql maps the
        /// whole selector, including anonymous types and DTOs. ToOne with a selector below has the
        /// same limit.
        /// </summary>
        public List<TReturn> ToList<TReturn>(Expression<Func<T, TReturn>> select) =>
            db.Rows(Sql(S.Lambda(select, "a"), limit), S, r => global::FreeSql.Sql.Get<TReturn>(r.GetValue(0)));
        public T ToOne() => Fetch(null, 1).FirstOrDefault();
        public TReturn ToOne<TReturn>(Expression<Func<T, TReturn>> select) =>
            db.Rows(Sql(S.Lambda(select, "a"), 1), S, r => global::FreeSql.Sql.Get<TReturn>(r.GetValue(0))).FirstOrDefault();
        public T First() => ToOne();
        public T[] ToArray() => ToList().ToArray();
        public long Count() => db.Run(Sql("COUNT(1)", null, false), S, cmd => Convert.ToInt64(cmd.ExecuteScalar()));
        public bool Any() => db.Rows(Sql("1", 1, false), S, r => true).Count > 0;
        public TMember Sum<TMember>(Expression<Func<T, TMember>> column) =>
            global::FreeSql.Sql.Get<TMember>(db.Run(Sql("SUM(" + S.Lambda(column, "a") + ")", null, false), S, cmd => cmd.ExecuteScalar()));
    }

    public class ISelect<T1, T2> where T1 : class where T2 : class
    {
        readonly ISelect<T1> q;
        internal ISelect(FreeSqlClient db) { q = new ISelect<T1>(db); }

        public ISelect<T1, T2> InnerJoin(Expression<Func<T1, T2, bool>> exp)
        {
            q.From += " INNER JOIN `" + TableInfo.Get(typeof(T2)).Name + "` b ON " + q.S.Lambda(exp, "a", "b");
            return this;
        }
        public ISelect<T1, T2> Where(Expression<Func<T1, T2, bool>> exp) { q.Wheres.Add(q.S.Lambda(exp, "a", "b")); return this; }
        public ISelect<T1, T2> OrderBy<TMember>(Expression<Func<T1, T2, TMember>> column) { q.Orders.Add(q.S.Lambda(column, "a", "b")); return this; }
        public ISelect<T1, T2> Count(out long count) { q.Count(out count); return this; }
        public ISelect<T1, T2> Page(int pageNumber, int pageSize) { q.Page(pageNumber, pageSize); return this; }
        public List<T1> ToList() => q.ToList();
    }

    public class IUpdate<T> where T : class
    {
        readonly FreeSqlClient db;
        readonly Sql s = new Sql();
        readonly TableInfo table = TableInfo.Get(typeof(T));
        readonly List<KeyValuePair<ColumnInfo, string>> sets = new List<KeyValuePair<ColumnInfo, string>>();
        readonly List<string> wheres = new List<string>();
        readonly HashSet<string> ignored = new HashSet<string>();
        T source;

        internal IUpdate(FreeSqlClient db) { this.db = db; }

        public IUpdate<T> Set<TMember>(Expression<Func<T, TMember>> column, TMember value)
        {
            s.Lambda(column, null);
            sets.Add(new KeyValuePair<ColumnInfo, string>(s.Target(column.Body), s.Param(value)));
            return this;
        }

        // a => a.Col == expr sets Col to expr; a => a.Col + x (or -) sets the leftmost column to the whole expression.
        public IUpdate<T> Set<TMember>(Expression<Func<T, TMember>> exp)
        {
            var body = exp.Body;
            s.Lambda(exp, null);
            var target = s.Target(body);
            if (body is BinaryExpression b && b.NodeType == ExpressionType.Equal) body = b.Right;
            sets.Add(new KeyValuePair<ColumnInfo, string>(target, s.Tr(body)));
            return this;
        }

        public IUpdate<T> SetSource(T source) { this.source = source; return this; }

        public IUpdate<T> IgnoreColumns(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression u ? u.Operand : columns.Body;
            foreach (var m in body is NewExpression n ? n.Arguments : (IEnumerable<Expression>)new[] { body })
                ignored.Add(((MemberExpression)m).Member.Name);
            return this;
        }

        public IUpdate<T> Where(Expression<Func<T, bool>> exp) { wheres.Add(s.Lambda(exp, null)); return this; }
        public IUpdate<T> WhereDynamic(object dywhere, bool not = false) { wheres.Add(s.Dynamic(table, dywhere, not, null)); return this; }

        public int ExecuteAffrows()
        {
            var all = sets.Where(x => !ignored.Contains(x.Key.Prop.Name)).Select(x => "`" + x.Key.Name + "` = " + x.Value).ToList();
            var w = new List<string>(wheres);
            if (source != null)
            {
                foreach (var c in table.Columns.Where(c => c.Updatable && !c.ServerTime && !ignored.Contains(c.Prop.Name) && !sets.Any(x => x.Key == c)))
                    all.Add("`" + c.Name + "` = " + s.Param(c.Read(source)));
                w.Add(s.Dynamic(table, source, false, null));
            }
            if (all.Count == 0 || w.Count == 0) return 0;
            // Server-time columns get this process's DateTime.Now as a parameter. FreeSql instead
            // writes the database's own time function into the SQL (now() or utc_timestamp() on
            // MySQL), so the value depends on the database clock there and on the client clock
            // here.
            foreach (var c in table.Columns.Where(c => c.Updatable && c.ServerTime && !sets.Any(x => x.Key == c)))
                all.Add("`" + c.Name + "` = " + s.Param(DateTime.Now));
            var sql = "UPDATE `" + table.Name + "` SET " + string.Join(", ", all) + " WHERE " + string.Join(" AND ", w);
            return db.Run(sql, s, cmd => cmd.ExecuteNonQuery());
        }
    }

    public class IDelete<T> where T : class
    {
        readonly FreeSqlClient db;
        readonly Sql s = new Sql();
        readonly TableInfo table = TableInfo.Get(typeof(T));
        readonly List<string> wheres = new List<string>();

        internal IDelete(FreeSqlClient db) { this.db = db; }

        public IDelete<T> Where(Expression<Func<T, bool>> exp) { wheres.Add(s.Lambda(exp, null)); return this; }
        public IDelete<T> Where(T item) => WhereDynamic(item);
        internal IDelete<T> WhereDynamic(object dywhere) { wheres.Add(s.Dynamic(table, dywhere, false, null)); return this; }

        string Sql => "DELETE FROM `" + table.Name + "` WHERE " + string.Join(" AND ", wheres);

        // Without any condition nothing is deleted.
        public int ExecuteAffrows() => wheres.Count == 0 ? 0 : db.Run(Sql, s, cmd => cmd.ExecuteNonQuery());
    }

    public class IInsert<T> where T : class
    {
        readonly FreeSqlClient db;
        readonly T source;
        readonly TableInfo table = TableInfo.Get(typeof(T));
        readonly HashSet<string> ignored = new HashSet<string>();

        internal IInsert(FreeSqlClient db, T source) { this.db = db; this.source = source; }

        public IInsert<T> IgnoreColumns(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression u ? u.Operand : columns.Body;
            foreach (var m in body is NewExpression n ? n.Arguments : (IEnumerable<Expression>)new[] { body })
                ignored.Add(((MemberExpression)m).Member.Name);
            return this;
        }

        // With upsert the key columns are written too and an existing row is updated instead.
        internal long Execute(bool identity, bool upsert = false)
        {
            var s = new Sql();
            var cols = table.Columns.Where(c => c.Attr.CanInsert && !ignored.Contains(c.Prop.Name) && (upsert || !c.Attr.IsIdentity)).ToList();
            var values = cols.Select(c => { var v = c.Read(source); if (c.ServerTime) c.Prop.SetValue(source, v); return s.Param(v); }).ToList();
            var sql = "INSERT INTO `" + table.Name + "` (" + string.Join(", ", cols.Select(c => "`" + c.Name + "`")) + ") VALUES (" + string.Join(", ", values) + ")";
            if (upsert)
            {
                var up = cols.Where(c => c.Updatable).Select(c => "`" + c.Name + "` = VALUES(`" + c.Name + "`)").DefaultIfEmpty("`" + table.Keys[0].Name + "` = `" + table.Keys[0].Name + "`");
                sql += " ON DUPLICATE KEY UPDATE " + string.Join(", ", up);
            }
            return db.Run(sql, s, cmd => { var n = cmd.ExecuteNonQuery(); return identity ? cmd.LastInsertedId : n; });
        }

        public long ExecuteIdentity() => Execute(true);
        public int ExecuteAffrows() => (int)Execute(false);
    }

    public class IBaseRepository<T> where T : class
    {
        readonly FreeSqlClient db;
        readonly TableInfo table = TableInfo.Get(typeof(T));
        internal IBaseRepository(FreeSqlClient db) { this.db = db; }

        public T Insert(T entity)
        {
            var id = new IInsert<T>(db, entity).ExecuteIdentity();
            if (table.Identity != null) table.Identity.Prop.SetValue(entity, global::FreeSql.Sql.ToProp(id, table.Identity.Prop.PropertyType));
            return entity;
        }

        // A default identity inserts; otherwise the row is updated when it exists and inserted when not.
        public T InsertOrUpdate(T entity)
        {
            var id = table.Identity?.Prop.GetValue(entity);
            if (table.Keys.Count == 0 || id != null && Convert.ToDecimal(id) == 0) return Insert(entity);
            new IInsert<T>(db, entity).Execute(false, true);
            return entity;
        }

        public int Update(T entity) => new IUpdate<T>(db).SetSource(entity).ExecuteAffrows();
        public int Delete(Expression<Func<T, bool>> predicate) => new IDelete<T>(db).Where(predicate).ExecuteAffrows();
        public ISelect<T> Where(Expression<Func<T, bool>> exp) => new ISelect<T>(db).Where(exp);
    }
}
