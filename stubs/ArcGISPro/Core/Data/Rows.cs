// Stand-in for ArcGIS Pro: rows, row buffers, cursors, query filters and selections over the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArcGIS.Core.Data.Exceptions;

namespace ArcGIS.Core.Data
{
    /// <summary>
    /// Rows, buffers, cursors and selections over the store's object arrays. FieldValues converts
    /// each written value to its field's type, and WhereClause turns a filter into a predicate on
    /// one row.
    /// </summary>
    public enum SelectionType { ObjectID, GlobalID }
    public enum SelectionOption { Normal, OnlyOne, Empty }

    public class QueryFilter
    {
        public string WhereClause { get; set; } = string.Empty;
    }

    /// <summary>Values of a new row, by field index or name.</summary>
    public sealed class RowBuffer : IDisposable
    {
        private readonly TableData _data;

        internal RowBuffer(TableData data)
        {
            _data = data;
            Values = new object[data.Fields.Count];
        }

        internal object[] Values { get; }

        public object this[int index]
        {
            get => Values[index];
            set => Values[index] = FieldValues.Coerce(_data.Fields[index], value);
        }

        public object this[string fieldName]
        {
            get => this[FieldValues.Index(_data, fieldName)];
            set => this[FieldValues.Index(_data, fieldName)] = value;
        }

        public void Dispose() { }
    }

    /// <summary>A copy of a stored row: changes are kept by Store.</summary>
    public class Row : IDisposable
    {
        private readonly object[] _stored;
        private readonly object[] _values;

        internal Row(Table table, object[] stored)
        {
            Table = table;
            _stored = stored;
            _values = (object[])stored.Clone();
        }

        internal Table Table { get; }

        internal static Row For(Table table, object[] stored) => table.Data.IsFeatureClass ? new Feature(table, stored) : new Row(table, stored);

        public object this[int index]
        {
            get => _values[index];
            // Setting a value changes only this copy, because no member here writes it back to the
            // stored row; in ArcGIS Pro, Row.Store saves such edits.
            set
            {
                Field f = Table.Data.Fields[index];
                if (f.FieldType == FieldType.OID || f.FieldType == FieldType.GlobalID)
                    throw new GeodatabaseFieldException($"The field '{f.Name}' is not editable.");
                _values[index] = FieldValues.Coerce(f, value);
            }
        }

        public object this[string fieldName]
        {
            get => this[FieldValues.Index(Table.Data, fieldName)];
            set => this[FieldValues.Index(Table.Data, fieldName)] = value;
        }

        public long GetObjectID()
        {
            int i = Table.Data.IndexOf(FieldType.OID);
            return i < 0 ? -1 : Convert.ToInt64(_values[i]);
        }

        /// <summary>The row's GlobalID, or Guid.Empty when the table has none.</summary>
        public Guid GetGlobalID()
        {
            int i = Table.Data.IndexOf(FieldType.GlobalID);
            return i < 0 || _values[i] == null ? Guid.Empty : Guid.Parse((string)_values[i]);
        }

        public void Delete()
        {
            lock (GdbStore.Sync)
            {
                Table.Store.DeleteRow(Table.Data, _stored);
            }
        }

        public void Dispose() { }
    }

    public sealed class Feature : Row
    {
        internal Feature(Table table, object[] stored) : base(table, stored) { }

        private int ShapeIndex => Table.Data.IndexOf(FieldType.Geometry);

        public Geometry.Geometry GetShape() => (Geometry.Geometry)this[ShapeIndex];

    }

    public sealed class RowCursor : IDisposable
    {
        private readonly IReadOnlyList<Row> _rows;
        private int _index = -1;

        internal RowCursor(IReadOnlyList<Row> rows) { _rows = rows; }

        public Row Current => _index >= 0 && _index < _rows.Count ? _rows[_index] : null;

        public bool MoveNext() => ++_index < _rows.Count;

        public void Dispose() { }
    }

    public sealed class Selection : IDisposable
    {
        private readonly List<long> _ids;

        internal Selection(List<long> ids) { _ids = ids; }

        public long GetCount() => _ids.Count;

        public IReadOnlyList<long> GetObjectIDs() => _ids.ToList();

        public void Dispose() { }
    }

    /// <summary>Field values: conversion to the field's type and comparison of keys.</summary>
    internal static class FieldValues
    {
        internal static int Index(TableData data, string fieldName)
        {
            int i = data.FindField(fieldName);
            if (i < 0)
                throw new ArgumentException($"The field '{fieldName}' does not exist in '{data.Name}'.");
            return i;
        }

        internal static string NewGlobalId() => "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";

        /// <summary>Converts a value to what a field of this type holds (GUIDs as "{UPPER}" text); null and DBNull give null.</summary>
        internal static object Coerce(Field field, object value)
        {
            if (value == null || value is DBNull)
                return null;
            try
            {
                switch (field.FieldType)
                {
                    case FieldType.SmallInteger: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    case FieldType.Integer: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case FieldType.BigInteger: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    case FieldType.Single: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    case FieldType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case FieldType.String: return Convert.ToString(value, CultureInfo.InvariantCulture);
                    case FieldType.Date:
                        if (value is string s)
                            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : DateTime.Parse(s, CultureInfo.CurrentCulture);
                        return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case FieldType.GUID:
                    case FieldType.GlobalID:
                        Guid g = value is Guid guid ? guid : Guid.Parse(value.ToString());
                        return "{" + g.ToString().ToUpperInvariant() + "}";
                    case FieldType.Geometry:
                        return (Geometry.Geometry)value;
                    default: return value;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new GeodatabaseFieldException($"The value '{value}' does not fit the field '{field.Name}' ({field.FieldType}).");
            }
        }

        /// <summary>Key values are equal as GUIDs when both are GUIDs, else as invariant text.</summary>
        internal static bool KeysEqual(object a, object b)
        {
            if (a == null || b == null)
                return false;
            string sa = Convert.ToString(a, CultureInfo.InvariantCulture), sb = Convert.ToString(b, CultureInfo.InvariantCulture);
            if (Guid.TryParse(sa, out Guid ga) && Guid.TryParse(sb, out Guid gb))
                return ga == gb;
            return sa == sb;
        }
    }

    /// <summary>The where clauses the add-in writes: none, 1=1, Field = 'text' and Field = number.</summary>
    internal static class WhereClause
    {
        /// <summary>
        /// Only three forms are understood here: an empty clause, 1=1, and one equality between a
        /// field and a literal. Anything else throws, whereas ArcGIS Pro hands full SQL where
        /// clauses to the database.
        /// </summary>
        internal static Func<object[], bool> Parse(TableData data, string where)
        {
            string w = where?.Trim() ?? string.Empty;
            if (w.Length == 0 || w.Replace(" ", "") == "1=1")
                return v => true;
            int eq = w.IndexOf('=');
            if (eq <= 0)
                throw new GeodatabaseException($"Unsupported where clause: {where}");
            string fieldName = w.Substring(0, eq).Trim();
            string literal = w.Substring(eq + 1).Trim();
            int i = data.FindField(fieldName);
            if (i < 0)
                throw new GeodatabaseFieldException($"A column was specified that does not exist: {fieldName}");
            Field field = data.Fields[i];

            if (literal.Length >= 2 && literal[0] == '\'' && literal[literal.Length - 1] == '\'')
            {
                string text = literal.Substring(1, literal.Length - 2).Replace("''", "'");
                if (field.FieldType == FieldType.GUID || field.FieldType == FieldType.GlobalID)
                    return v => FieldValues.KeysEqual(v[i], text);
                if (field.FieldType == FieldType.Date)
                {
                    DateTime d = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    return v => v[i] is DateTime dv && dv == d;
                }
                return v => v[i] != null && Convert.ToString(v[i], CultureInfo.InvariantCulture) == text;
            }
            if (double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return v => v[i] != null && !(v[i] is string) && Convert.ToDouble(v[i], CultureInfo.InvariantCulture) == number;
            throw new GeodatabaseException($"Unsupported where clause: {where}");
        }
    }
}
