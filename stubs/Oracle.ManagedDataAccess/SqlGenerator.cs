// Stand-in for the Oracle client's Entity Framework 6 provider: turns EF command trees into PostgreSQL SQL
// for the Oracle client stand-in, which hands on to Npgsql/PostgreSQL. Identifiers are lower case and
// double-quoted; EF's schema name is left out, so every table is looked up in "public".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Oracle.ManagedDataAccess.EntityFramework
{
    // The columns of a row: path ("Prop" or "Var.Prop") to the SQL giving it, in the row type's order.
    sealed class Scope
    {
        /// <summary>
        /// Command turns one command tree into an OracleCommand. Queries go through Rel, which
        /// builds a Stmt for each relational node. It folds a filter, projection, sort, skip,
        /// limit, distinct or grouping into the SELECT below when that SELECT's flags allow, and
        /// otherwise wraps it as a sub-query whose columns are read back as alias.c0, alias.c1 and
        /// so on. Resolve maps a value to its Scope of column SQL, Sql writes scalar expressions,
        /// and the shared env maps each binding variable to its Scope, so a binding is registered
        /// before its predicate, keys or projection are written. Inserts, updates and deletes set
        /// dml first, so their constants become numbered parameters.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> Cols = new List<KeyValuePair<string, string>>();
        public void Add(string path, string sql) => Cols.Add(new KeyValuePair<string, string>(path, sql));
        public void Add(string prefix, Scope inner) { foreach (var c in inner.Cols) Add(c.Key == "" ? prefix : prefix + "." + c.Key, c.Value); }
        public string this[string path] => Cols.First(c => c.Key == path).Value;

        public Scope Sub(string name)
        {
            var s = new Scope();
            foreach (var c in Cols)
                if (c.Key == name) s.Add("", c.Value);
                else if (c.Key.StartsWith(name + ".")) s.Add(c.Key.Substring(name.Length + 1), c.Value);
            return s;
        }
    }

    // One SELECT being built. Scope gives the element's columns in terms of the FROM clause, so a
    // filter, projection, sort or limit on top is merged into it where SQL keeps the meaning.
    sealed class Stmt
    {
        static readonly Regex SimpleSql = new Regex(@"^(t\d+\.(c\d+|""[^""]*"")|@\w+|-?\d+|TRUE|FALSE)$");
        public string From, Where, GroupBy, OrderBy, Limit, Offset;
        public Scope Scope = new Scope();
        public bool Distinct, Grouped, IsJoin;
        public bool Plain => !Distinct && !Grouped && Limit == null && Offset == null;
        public bool Simple => Scope.Cols.All(c => SimpleSql.IsMatch(c.Value));
        public bool Pure => Plain && Simple && Where == null && OrderBy == null;

        public string Sql() =>
            "SELECT " + (Distinct ? "DISTINCT " : "") + SqlGenerator.Select(Scope)
            + " FROM " + From + (Where == null ? "" : " WHERE " + Where) + (GroupBy == null ? "" : " GROUP BY " + GroupBy)
            + (OrderBy == null ? "" : " ORDER BY " + OrderBy) + (Limit == null ? "" : " LIMIT " + Limit) + (Offset == null ? "" : " OFFSET " + Offset);
    }

    sealed class SqlGenerator
    {
        static readonly Dictionary<string, string> Functions = new Dictionary<string, string>
        {
            ["Length"] = "LENGTH", ["ToUpper"] = "UPPER", ["ToLower"] = "LOWER", ["Trim"] = "BTRIM", ["LTrim"] = "LTRIM", ["RTrim"] = "RTRIM",
            ["Replace"] = "REPLACE", ["Substring"] = "SUBSTR", ["Reverse"] = "REVERSE",
            ["Count"] = "COUNT", ["BigCount"] = "COUNT", ["Sum"] = "SUM", ["Max"] = "MAX", ["Min"] = "MIN", ["Avg"] = "AVG",
        };

        readonly Dictionary<string, Scope> env = new Dictionary<string, Scope>();
        OracleCommand dml;   // set while writing an insert, update or delete: its constants become parameters
        int aliases;

        public OracleCommand Command(DbCommandTree tree)
        {
            var cmd = new OracleCommand();
            if (tree is DbQueryCommandTree q)
            {
                cmd.CommandText = Rel(q.Query).Sql();
                foreach (var p in q.Parameters) cmd.Parameters.Add(new OracleParameter { ParameterName = p.Key, DbType = DbTypeOf(p.Value) });
                return cmd;
            }
            var m = (DbModificationCommandTree)tree;
            dml = cmd;
            var table = Table(((DbScanExpression)m.Target.Expression).Target);
            var target = new Scope();
            foreach (var p in Props(m.Target.VariableType.EdmType)) target.Add(p.Name, Q(p.Name));
            env[m.Target.VariableName] = target;
            string Sets(IEnumerable<DbModificationClause> clauses, string format) =>
                string.Join(", ", clauses.Cast<DbSetClause>().Select(c => string.Format(format, Sql(c.Property), Sql(c.Value))));
            DbExpression returning = null;
            if (m is DbInsertCommandTree ins)
            {
                cmd.CommandText = "INSERT INTO " + table + " (" + Sets(ins.SetClauses, "{0}") + ") VALUES (" + Sets(ins.SetClauses, "{1}") + ")";
                returning = ins.Returning;
            }
            else if (m is DbUpdateCommandTree upd)
            {
                cmd.CommandText = "UPDATE " + table + " SET " + Sets(upd.SetClauses, "{0} = {1}") + " WHERE " + Sql(upd.Predicate);
                returning = upd.Returning;
            }
            else cmd.CommandText = "DELETE FROM " + table + " WHERE " + Sql(((DbDeleteCommandTree)m).Predicate);
            if (returning != null) cmd.CommandText += " RETURNING " + string.Join(", ", Resolve(returning).Cols.Select(c => c.Value));
            return cmd;
        }

        public static string PgType(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.String: return "text";
                default: throw new NotSupportedException("type " + kind);
            }
        }

        static PrimitiveTypeKind Kind(TypeUsage t) => ((PrimitiveType)t.EdmType).PrimitiveTypeKind;
        static DbType DbTypeOf(TypeUsage t) => (DbType)Enum.Parse(typeof(DbType), Kind(t).ToString());
        static string Cast(string sql, TypeUsage t) => "CAST(" + sql + " AS " + PgType(Kind(t)) + ")";
        static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        static string Table(EntitySetBase set) => Q(set.Table ?? set.Name);
        static IEnumerable<EdmProperty> Props(EdmType t) => ((StructuralType)t).Members.OfType<EdmProperty>();
        static bool IsPrimitive(TypeUsage t) => t.EdmType is PrimitiveType;
        string Alias() => "t" + aliases++;

        // Nulls of a row type: one typed NULL per primitive column.
        static void Nulls(Scope s, string prefix, TypeUsage t)
        {
            if (IsPrimitive(t)) s.Add(prefix, Cast("NULL", t));
            else foreach (var p in Props(t.EdmType)) Nulls(s, prefix == "" ? p.Name : prefix + "." + p.Name, p.TypeUsage);
        }

        Stmt Wrap(Stmt s)
        {
            var alias = Alias();
            return new Stmt { From = "(" + s.Sql() + ") AS " + alias, Scope = Columns(s.Scope, alias) };
        }

        Stmt Input(DbExpressionBinding b, Func<Stmt, bool> canMerge)
        {
            var s = Rel(b.Expression);
            if (!canMerge(s)) s = Wrap(s);
            env[b.VariableName] = s.Scope;
            return s;
        }

        // A FROM item for a join: a plain table or join goes in as it is, anything else as a sub-query.
        string FromItem(DbExpressionBinding b)
        {
            var s = Rel(b.Expression);
            if (!s.Pure) s = Wrap(s);
            env[b.VariableName] = s.Scope;
            return s.IsJoin ? "(" + s.From + ")" : s.From;
        }

        Stmt Joined(string from, params DbExpressionBinding[] inputs)
        {
            var s = new Stmt { From = from, IsJoin = true };
            foreach (var b in inputs) s.Scope.Add(b.VariableName, env[b.VariableName]);
            return s;
        }

        string OrderBy(IList<DbSortClause> keys) => string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? "" : " DESC")));

        Stmt Rel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                {
                    var alias = Alias();
                    var s = new Stmt { From = Table(scan.Target) + " AS " + alias };
                    foreach (var p in Props(scan.Target.ElementType)) s.Scope.Add(p.Name, alias + "." + Q(p.Name));
                    return s;
                }
                case DbFilterExpression f:
                {
                    var s = Input(f.Input, x => x.Plain && x.Simple);
                    var where = Sql(f.Predicate);
                    s.Where = s.Where == null ? where : "(" + s.Where + " AND " + where + ")";
                    return s;
                }
                case DbProjectExpression p:
                {
                    var s = Input(p.Input, x => !x.Distinct && !x.Grouped && x.Simple);
                    s.Scope = Resolve(p.Projection);
                    return s;
                }
                case DbSortExpression o:
                {
                    var s = Input(o.Input, x => x.Plain && x.Simple);
                    s.OrderBy = OrderBy(o.SortOrder);
                    return s;
                }
                case DbSkipExpression k:
                {
                    var s = Input(k.Input, x => x.Plain && x.Simple);
                    s.OrderBy = OrderBy(k.SortOrder);
                    s.Offset = Sql(k.Count);
                    return s;
                }
                case DbLimitExpression l:
                {
                    var s = Rel(l.Argument);
                    if (s.Limit != null) s = Wrap(s);
                    s.Limit = Sql(l.Limit);
                    return s;
                }
                case DbDistinctExpression d:
                {
                    var s = Rel(d.Argument);
                    if (!s.Plain || s.OrderBy != null) s = Wrap(s);
                    s.Distinct = true;
                    return s;
                }
                case DbGroupByExpression g:
                {
                    var s = Rel(g.Input.Expression);
                    if (!s.Plain || s.OrderBy != null) s = Wrap(s);
                    env[g.Input.VariableName] = env[g.Input.GroupVariableName] = s.Scope;
                    var row = (RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType;
                    var scope = new Scope();
                    for (int i = 0; i < g.Keys.Count; i++) scope.Add(row.Properties[i].Name, Resolve(g.Keys[i]));
                    int keys = scope.Cols.Count;
                    for (int i = 0; i < g.Aggregates.Count; i++) scope.Add(row.Properties[g.Keys.Count + i].Name, Aggregate(g.Aggregates[i]));
                    s.Scope = scope;
                    s.Grouped = true;
                    if (keys > 0) s.GroupBy = string.Join(", ", Enumerable.Range(1, keys));
                    return s;
                }
                case DbJoinExpression j:
                {
                    var left = FromItem(j.Left);
                    var right = FromItem(j.Right);
                    // Only inner and left outer joins are written; a full outer join throws here,
                    // while the Oracle provider translates it.
                    var kind = j.ExpressionKind == DbExpressionKind.InnerJoin ? " JOIN " : j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN " : throw new NotSupportedException("Oracle stand-in: " + j.ExpressionKind);
                    return Joined(left + kind + right + " ON " + Sql(j.JoinCondition), j.Left, j.Right);
                }
                case DbCrossJoinExpression c:
                    return Joined(string.Join(" CROSS JOIN ", c.Inputs.Select(FromItem).ToList()), c.Inputs.ToArray());
                case DbApplyExpression a:
                {
                    var left = FromItem(a.Input);
                    var r = Rel(a.Apply.Expression);
                    string right;
                    if (r.Pure && !r.IsJoin) right = (r.From.StartsWith("(") ? "LATERAL " : "") + r.From;
                    else
                    {
                        var alias = Alias();
                        right = "LATERAL (" + r.Sql() + ") AS " + alias;
                        r.Scope = Columns(r.Scope, alias);
                    }
                    env[a.Apply.VariableName] = r.Scope;
                    var cross = a.ExpressionKind == DbExpressionKind.CrossApply;
                    return Joined(left + (cross ? " CROSS JOIN " : " LEFT JOIN ") + right + (cross ? "" : " ON TRUE"), a.Input, a.Apply);
                }
                case DbUnionAllExpression u:
                {
                    var left = Rel(u.Left);
                    var text = "(" + left.Sql() + ") UNION ALL (" + Rel(u.Right).Sql() + ")";
                    var alias = Alias();
                    return new Stmt { From = "(" + text + ") AS " + alias, Scope = Columns(left.Scope, alias) };
                }
                case DbNewInstanceExpression n:
                {
                    var rows = n.Arguments.Select(Resolve).ToList();
                    var alias = Alias();
                    return new Stmt { From = "(" + string.Join(" UNION ALL ", rows.Select(r => "SELECT " + Select(r))) + ") AS " + alias, Scope = Columns(rows[0], alias) };
                }
                default:
                    throw new NotSupportedException("Oracle stand-in: " + e.ExpressionKind + " as a collection");
            }
        }

        public static string Select(Scope s) => string.Join(", ", s.Cols.Select((c, i) => c.Value + " AS c" + i));

        // The paths of s, read from the sub-query alias by position.
        static Scope Columns(Scope s, string alias)
        {
            var r = new Scope();
            for (int i = 0; i < s.Cols.Count; i++) r.Add(s.Cols[i].Key, alias + ".c" + i);
            return r;
        }

        string Aggregate(DbAggregate a)
        {
            var f = a as DbFunctionAggregate ?? throw new NotSupportedException("Oracle stand-in: group aggregate");
            var name = Functions.TryGetValue(f.Function.Name, out var n) ? n : f.Function.Name.ToUpperInvariant();
            var arg = Sql(f.Arguments[0]);
            return Cast(name + "(" + (f.Distinct ? "DISTINCT " : "") + arg + ")", f.ResultType);
        }

        // The columns of a value: one for a primitive value, one per primitive member for a row or entity.
        Scope Resolve(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v: return env[v.VariableName];
                case DbPropertyExpression p: return Resolve(p.Instance).Sub(p.Property.Name);
                case DbNullExpression _ when !IsPrimitive(e.ResultType):
                {
                    var s = new Scope();
                    Nulls(s, "", e.ResultType);
                    return s;
                }
                case DbNewInstanceExpression n when !IsPrimitive(e.ResultType):
                {
                    var s = new Scope();
                    var members = Props(n.ResultType.EdmType).ToList();
                    for (int i = 0; i < members.Count; i++) s.Add(members[i].Name, Resolve(n.Arguments[i]));
                    return s;
                }
                default:
                {
                    var s = new Scope();
                    s.Add("", Sql(e));
                    return s;
                }
            }
        }

        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    return Resolve(e)[""];
                case DbConstantExpression c:
                    if (dml == null) return Literal(c.Value, c.ResultType);
                    var name = "p" + dml.Parameters.Count;
                    dml.Parameters.Add(new OracleParameter(name, c.Value) { DbType = DbTypeOf(c.ResultType) });
                    return "@" + name;
                case DbNullExpression _: return Cast("NULL", e.ResultType);
                // Parameters are written with an @ prefix, as are the p0, p1 names made for
                // constants above, which Npgsql accepts; the Oracle client binds names written
                // with a colon.
                case DbParameterReferenceExpression p: return "@" + p.ParameterName;
                case DbComparisonExpression cmp:
                {
                    var op = cmp.ExpressionKind == DbExpressionKind.Equals ? " = " : cmp.ExpressionKind == DbExpressionKind.NotEquals ? " <> "
                        : cmp.ExpressionKind == DbExpressionKind.LessThan ? " < " : cmp.ExpressionKind == DbExpressionKind.LessThanOrEquals ? " <= "
                        : cmp.ExpressionKind == DbExpressionKind.GreaterThan ? " > " : " >= ";
                    return "(" + Sql(cmp.Left) + op + Sql(cmp.Right) + ")";
                }
                case DbAndExpression and: return "(" + Sql(and.Left) + " AND " + Sql(and.Right) + ")";
                case DbOrExpression or: return "(" + Sql(or.Left) + " OR " + Sql(or.Right) + ")";
                case DbNotExpression not: return "(NOT " + Sql(not.Argument) + ")";
                case DbIsNullExpression isNull: return "(" + Sql(isNull.Argument) + " IS NULL)";
                case DbArithmeticExpression ar:
                {
                    if (ar.ExpressionKind == DbExpressionKind.UnaryMinus) return "(-" + Sql(ar.Arguments[0]) + ")";
                    var op = ar.ExpressionKind == DbExpressionKind.Plus ? " + " : ar.ExpressionKind == DbExpressionKind.Minus ? " - "
                        : ar.ExpressionKind == DbExpressionKind.Multiply ? " * " : ar.ExpressionKind == DbExpressionKind.Divide ? " / " : " % ";
                    return "(" + Sql(ar.Arguments[0]) + op + Sql(ar.Arguments[1]) + ")";
                }
                case DbCaseExpression cs:
                    return "CASE" + string.Concat(cs.When.Select((w, i) => " WHEN " + Sql(w) + " THEN " + Sql(cs.Then[i]))) + " ELSE " + Sql(cs.Else) + " END";
                case DbCastExpression cast: return Cast(Sql(cast.Argument), cast.ResultType);
                case DbInExpression inList: return "(" + Sql(inList.Item) + " IN (" + string.Join(", ", inList.List.Select(Sql)) + "))";
                case DbIsEmptyExpression empty: return "(NOT EXISTS (" + Rel(empty.Argument).Sql() + "))";
                case DbElementExpression el: return "(" + Rel(el.Argument).Sql() + ")";
                case DbFunctionExpression f: return Function(f);
                default: throw new NotSupportedException("Oracle stand-in: " + e.ExpressionKind);
            }
        }

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Sql).ToArray();
            var name = f.Function.Name;
            switch (f.Function.NamespaceName == "Edm" ? name : "")
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(STRPOS(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(STRPOS(" + a[0] + ", " + a[1] + ") = 1)";
                case "IndexOf": return "STRPOS(" + a[1] + ", " + a[0] + ")";
                case "TruncateTime": return "DATE_TRUNC('day', CAST(" + a[0] + " AS timestamp))";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "Year": case "Month": case "Day": case "Hour": case "Minute": return "CAST(EXTRACT(" + name.ToUpperInvariant() + " FROM " + a[0] + ") AS int4)";
            }
            if (f.Function.NamespaceName == "Edm" && Functions.TryGetValue(name, out var fn)) return fn + "(" + string.Join(", ", a) + ")";
            // Any function not matched above throws, where the Oracle provider translates many
            // more EDM canonical functions, such as math and date arithmetic.
            throw new NotSupportedException("Oracle stand-in: function " + name);
        }

        static string Literal(object value, TypeUsage type)
        {
            if (value is Enum e) value = Convert.ChangeType(e, e.GetTypeCode());
            switch (value)
            {
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "TRUE" : "FALSE";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case DateTime d: return Cast("'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'", type);
                case byte[] bytes: return Cast("'\\x" + BitConverter.ToString(bytes).Replace("-", "") + "'", type);
                case double d: return Cast("'" + d.ToString("R", CultureInfo.InvariantCulture) + "'", type);
                case float f: return Cast("'" + f.ToString("R", CultureInfo.InvariantCulture) + "'", type);
                default: return Cast("'" + Convert.ToString(value, CultureInfo.InvariantCulture) + "'", type);
            }
        }
    }
}
