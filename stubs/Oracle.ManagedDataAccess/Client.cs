// Stand-in for the Oracle managed client (ODP.NET): the ADO.NET classes hand on to Npgsql/PostgreSQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();
        public override DbConnection CreateConnection() => new OracleConnection();
        public override DbCommand CreateCommand() => new OracleCommand();
        public override DbParameter CreateParameter() => new OracleParameter();
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public OracleConnection() { Inner.StateChange += (s, e) => OnStateChange(e); }
        public OracleConnection(string connectionString) : this() { ConnectionString = connectionString; }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        protected override DbProviderFactory DbProviderFactory => OracleClientFactory.Instance;
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
        protected override DbTransaction BeginDbTransaction(IsolationLevel level) => new OracleTransaction(this, Inner.BeginTransaction(level));
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        readonly OracleConnection connection;
        internal readonly NpgsqlTransaction Inner;
        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction inner) { this.connection = connection; Inner = inner; }
        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class OracleCommand : DbCommand, ICloneable
    {
        // PostgreSQL has no SYSDATE; string literals are matched too so that only the bare word is replaced.
        static readonly Regex Sysdate = new Regex(@"'[^']*'|\bsysdate\b", RegexOptions.IgnoreCase);
        readonly OracleParameterCollection parameters = new OracleParameterCollection();
        NpgsqlCommand running;

        /// <summary>
        /// BindByName is never read in this stub: parameters always go to Npgsql by name. In
        /// ODP.NET, BindByName false, which is the default, binds parameters by position.
        /// </summary>
        public bool BindByName { get; set; }
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbTransaction DbTransaction { get; set; }
        public new OracleParameterCollection Parameters => parameters;
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbParameter CreateDbParameter() => new OracleParameter();
        public override void Prepare() { }
        public override void Cancel() => running?.Cancel();

        public object Clone()
        {
            var copy = new OracleCommand { CommandText = CommandText, CommandTimeout = CommandTimeout, CommandType = CommandType, Connection = Connection, DbTransaction = DbTransaction, BindByName = BindByName };
            foreach (OracleParameter p in parameters) copy.parameters.Add(p.Clone());
            return copy;
        }

        NpgsqlCommand Build()
        {
            var text = Sysdate.Replace(CommandText ?? "", m => m.Value.StartsWith("'") ? m.Value : "LOCALTIMESTAMP");
            var cmd = new NpgsqlCommand(text, Connection.Inner, (DbTransaction as OracleTransaction)?.Inner) { CommandTimeout = CommandTimeout, CommandType = CommandType };
            foreach (OracleParameter p in parameters)
            {
                var value = p.Value is Enum e ? Convert.ChangeType(e, e.GetTypeCode()) : p.Value ?? DBNull.Value;
                // The value goes into a new NpgsqlParameter, and nothing copies it back after the
                // command runs. So an Output or InputOutput OracleParameter keeps its old Value in
                // this stub, whereas ODP.NET writes the returned value into it.
                var np = new NpgsqlParameter(p.ParameterName.TrimStart(':', '@'), value) { Direction = p.Direction };
                if (p.TypeSet) np.DbType = p.DbType;
                cmd.Parameters.Add(np);
            }
            return running = cmd;
        }

        public override int ExecuteNonQuery() { using (var cmd = Build()) return cmd.ExecuteNonQuery(); }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader()) return reader.Read() ? reader.GetValue(0) : null;
        }

        public new OracleDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new OracleDataReader ExecuteReader(CommandBehavior behavior) => (OracleDataReader)ExecuteDbDataReader(behavior);

        // The reader is read to its end here, so the connection is free again for the next command
        // while the caller goes through the rows, as Oracle allows several open readers.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The behavior argument is ignored in this stub, so CommandBehavior.CloseConnection
            // leaves the connection open when the reader closes. In ODP.NET, closing the reader
            // then closes the connection.
            using (var cmd = Build())
            using (var reader = cmd.ExecuteReader())
                return new OracleDataReader(reader);
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        DbType dbType = DbType.String;
        internal bool TypeSet;

        public OracleParameter() { }
        public OracleParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }

        public override DbType DbType { get => dbType; set { dbType = value; TypeSet = true; } }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { dbType = DbType.String; TypeSet = false; }

        internal OracleParameter Clone() => new OracleParameter(ParameterName, Value) { dbType = dbType, TypeSet = TypeSet, Direction = Direction, IsNullable = IsNullable, Size = Size };
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter parameter) { items.Add(parameter); return parameter; }
        public override int Add(object value) { items.Add((OracleParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override int Count => items.Count;
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((OracleParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => items.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        public override object SyncRoot => items;
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OracleParameter)value;
    }

    // Holds every result set of the command; column names come in upper case, as Oracle gives them.
    public sealed class OracleDataReader : DbDataReader
    {
        sealed class Result { public string[] Names, TypeNames; public Type[] Types; public List<object[]> Rows = new List<object[]>(); }
        readonly List<Result> results = new List<Result>();
        readonly int recordsAffected;
        int resultIndex, rowIndex = -1;
        bool closed;

        internal OracleDataReader(NpgsqlDataReader reader)
        {
            do
            {
                var r = new Result { Names = new string[reader.FieldCount], TypeNames = new string[reader.FieldCount], Types = new Type[reader.FieldCount] };
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    r.Names[i] = reader.GetName(i).ToUpperInvariant();
                    r.TypeNames[i] = reader.GetDataTypeName(i);
                    r.Types[i] = reader.GetFieldType(i);
                }
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    r.Rows.Add(row);
                }
                results.Add(r);
            } while (reader.NextResult());
            reader.Close();
            recordsAffected = reader.RecordsAffected;
        }

        Result Current => results[resultIndex];
        object[] Row => Current.Rows[rowIndex];

        public override int Depth => 0;
        public override int FieldCount => Current.Names.Length;
        public override bool HasRows => Current.Rows.Count > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected => recordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool Read() => ++rowIndex < Current.Rows.Count;
        public override bool NextResult()
        {
            if (resultIndex + 1 >= results.Count) return false;
            resultIndex++;
            rowIndex = -1;
            return true;
        }
        public override void Close() => closed = true;
        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetOrdinal(string name)
        {
            int i = Array.IndexOf(Current.Names, name);
            if (i < 0) i = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }

        public override object GetValue(int ordinal) => Row[ordinal];
        public override bool IsDBNull(int ordinal) => Row[ordinal] is DBNull;
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        public override T GetFieldValue<T>(int ordinal)
        {
            var v = GetValue(ordinal);
            return v is T t ? t : (T)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal) => GetFieldValue<bool>(ordinal);
        public override byte GetByte(int ordinal) => GetFieldValue<byte>(ordinal);
        public override char GetChar(int ordinal) => GetFieldValue<char>(ordinal);
        public override DateTime GetDateTime(int ordinal) => GetFieldValue<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => GetFieldValue<decimal>(ordinal);
        public override double GetDouble(int ordinal) => GetFieldValue<double>(ordinal);
        public override float GetFloat(int ordinal) => GetFieldValue<float>(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => GetFieldValue<short>(ordinal);
        public override int GetInt32(int ordinal) => GetFieldValue<int>(ordinal);
        public override long GetInt64(int ordinal) => GetFieldValue<long>(ordinal);
        // A number comes as its text too: the program reads max(BILL_NO) and racun with GetString.
        public override string GetString(int ordinal)
        {
            var v = GetValue(ordinal);
            return v is DBNull ? throw new InvalidCastException("Column " + ordinal + " is null.") : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])GetValue(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = GetString(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
