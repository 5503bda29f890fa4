// Stand-in for the SimpleSQL asset: a SQLite database file under persistentDataPath, over Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace SimpleSQL {
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    public class SimpleDataRow {
        public List<object> fields = new List<object>();
        public object this[int index] => fields[index];
    }

    public class SimpleDataTable {
        public List<SimpleDataRow> rows = new List<SimpleDataRow>();
    }

    /// <summary>Row classes map their public read/write properties to columns of a table named after the class.</summary>
    public class SimpleSQLManager : MonoBehaviour {
        public string databaseFile = "game.db";

        public int CreateTable<T>() {
            var columns = Columns(typeof(T)).Select(p => $"\"{p.Name}\" {SqlType(p.PropertyType)}" + (p.IsDefined(typeof(PrimaryKeyAttribute)) ? " PRIMARY KEY NOT NULL" : ""));
            return Execute($"CREATE TABLE IF NOT EXISTS \"{typeof(T).Name}\" ({string.Join(", ", columns)})");
        }

        public List<T> Table<T>() where T : new() {
            PropertyInfo[] columns = Columns(typeof(T));
            // All rows are read into a list at once. This is unlike SimpleSQL, whose Table<T>
            // returns a query that can be filtered before it runs.
            var rows = new List<T>();
            using SqliteConnection connection = Open();
            using SqliteCommand command = Command(connection, $"SELECT * FROM \"{typeof(T).Name}\"");
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read()) {
                var row = new T();
                for (int i = 0; i < reader.FieldCount; i++) {
                    PropertyInfo p = columns.FirstOrDefault(c => c.Name == reader.GetName(i));
                    p?.SetValue(row, FromDb(reader.GetValue(i), p.PropertyType));
                }
                rows.Add(row);
            }
            return rows;
        }

        public int Insert(object obj) {
            PropertyInfo[] columns = Columns(obj.GetType());
            string names = string.Join(", ", columns.Select(c => $"\"{c.Name}\""));
            string values = string.Join(", ", columns.Select((c, i) => "@p" + i));
            return Execute($"INSERT INTO \"{obj.GetType().Name}\" ({names}) VALUES ({values})", columns.Select(c => c.GetValue(obj)).ToArray());
        }

        public int UpdateTable(object obj) {
            PropertyInfo key = Key(obj.GetType());
            PropertyInfo[] columns = Columns(obj.GetType()).Where(c => c != key).ToArray();
            string set = string.Join(", ", columns.Select((c, i) => $"\"{c.Name}\" = @p{i}"));
            var args = columns.Select(c => c.GetValue(obj)).Append(key.GetValue(obj)).ToArray();
            return Execute($"UPDATE \"{obj.GetType().Name}\" SET {set} WHERE \"{key.Name}\" = @p{columns.Length}", args);
        }

        public int Delete<T>(T obj) {
            PropertyInfo key = Key(typeof(T));
            return Execute($"DELETE FROM \"{typeof(T).Name}\" WHERE \"{key.Name}\" = @p0", key.GetValue(obj));
        }

        /// <summary>Runs the given SQL (parameters as @p0, @p1...); integers come back as int when they fit.</summary>
        public SimpleDataTable QueryGeneric(string sql, params object[] args) {
            var table = new SimpleDataTable();
            using SqliteConnection connection = Open();
            using SqliteCommand command = Command(connection, sql, args);
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read()) {
                var row = new SimpleDataRow();
                for (int i = 0; i < reader.FieldCount; i++) {
                    object v = reader.GetValue(i);
                    row.fields.Add(v is DBNull ? null : v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v);
                }
                table.rows.Add(row);
            }
            return table;
        }

        public int Execute(string sql, params object[] args) {
            using SqliteConnection connection = Open();
            using SqliteCommand command = Command(connection, sql, args);
            return command.ExecuteNonQuery();
        }

        // No pooling: a database file removed between runs must not live on in a pooled connection.
        SqliteConnection Open() {
            var connection = new SqliteConnection($"Data Source={Path.Combine(Application.persistentDataPath, databaseFile)};Pooling=False");
            connection.Open();
            return connection;
        }

        static SqliteCommand Command(SqliteConnection connection, string sql, params object[] args) {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
            return command;
        }

        static PropertyInfo[] Columns(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        /// <summary>
        /// A type without a PrimaryKey throws InvalidOperationException here, unlike SimpleSQL,
        /// whose Update and Delete throw NotSupportedException in that case.
        /// </summary>
        static PropertyInfo Key(Type type) =>
            Columns(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute))) ?? throw new InvalidOperationException(type.Name + " has no PrimaryKey");

        static string SqlType(Type type) {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return "varchar";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return "float";
            if (type == typeof(byte[])) return "blob";
            return "integer";
        }

        // Enums, booleans and DateTime (as ticks) are stored as integers.
        static object ToDb(object value) => value switch {
            null => DBNull.Value,
            Enum e => Convert.ToInt64(e),
            bool b => b ? 1L : 0L,
            DateTime d => d.Ticks,
            _ => value
        };

        static object FromDb(object value, Type type) {
            if (value is DBNull) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
            if (type == typeof(DateTime)) return new DateTime(Convert.ToInt64(value));
            return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
        }
    }
}
