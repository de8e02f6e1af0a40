// Stand-in for the FreeSql attributes, DynamicFilterInfo and the Between extension the entities and routes use.
using System;
using System.Collections.Generic;

namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute { public string Name { get; set; } }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string DbType { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        public bool CanUpdate { get; set; } = true;
        public bool CanInsert { get; set; } = true;
        public DateTimeKind ServerTime { get; set; }
    }

    // List<TChild>: TChild.Bind == this.PK; single TOther: this.Bind == TOther.PK.
    // TempPrimary names the key to use in place of that PK (this's for a list, TOther's for a single).
    // ManyToMany names a link table whose single navigations to both sides give the two keys.
    [AttributeUsage(AttributeTargets.Property)]
    public class NavigateAttribute : Attribute
    {
        public string Bind { get; }
        public string TempPrimary { get; set; }
        public Type ManyToMany { get; set; }
        public NavigateAttribute() { }
        public NavigateAttribute(string bind) { Bind = bind; }
    }
}

namespace FreeSql.Internal.Model
{
    public enum DynamicFilterLogic { And, Or }
    public enum DynamicFilterOperator { Eq, In, BetweenEnd }

    public class DynamicFilterInfo
    {
        public DynamicFilterLogic Logic { get; set; }
        public string Field { get; set; }
        public DynamicFilterOperator Operator { get; set; }
        public object Value { get; set; }
        public List<DynamicFilterInfo> Filters { get; set; } = new List<DynamicFilterInfo>();
    }
}


public static class FreeSqlGlobalExpressionCallExtensions
{
    // Inclusive on both ends; translated to BETWEEN inside query lambdas.
    public static bool Between(this DateTime that, DateTime start, DateTime end) => that >= start && that <= end;
}
