// Stand-in for ArcGIS Pro: tables, feature classes, relationship classes and their definitions, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data
{
    /// <summary>
    /// Tables, feature classes and relationship classes over an in-memory store of rows held as
    /// object arrays. Every read and write takes one global lock. CreateRow fills in the object id
    /// and GlobalID itself, and Search, Select and GetCount all filter through the same
    /// where-clause matcher.
    /// </summary>
    public enum DatasetType { Unknown, Table, FeatureClass, RelationshipClass }

    public enum FieldType { SmallInteger, Integer, Single, Double, String, Date, OID, Geometry, Blob, Raster, GUID, GlobalID, XML, BigInteger }

    public sealed class Field
    {
        internal Field(string name, string aliasName, FieldType fieldType, int length)
        {
            Name = name; AliasName = aliasName ?? name; FieldType = fieldType; Length = length;
        }

        public string Name { get; }
        public string AliasName { get; }
        public FieldType FieldType { get; }
        public int Length { get; }
    }

    public abstract class Dataset : IDisposable
    {
        public abstract string GetName();
        /// <summary>
        /// Dispose does nothing in this stub, unlike ArcGIS Pro, where it releases the underlying
        /// dataset.
        /// </summary>
        public void Dispose() { }
    }

    public class Table : Dataset
    {
        internal Table(GdbStore store, TableData data) { Store = store; Data = data; }

        internal GdbStore Store { get; }
        internal TableData Data { get; }

        public override string GetName() => Data.Name;

        public TableDefinition GetDefinition() => Definition.Of(Data);

        public RowBuffer CreateRowBuffer() => new RowBuffer(Data);

        /// <summary>Adds a row from the buffer: the next object id, a new GlobalID, the buffer's values.</summary>
        public Row CreateRow(RowBuffer rowBuffer)
        {
            lock (GdbStore.Sync)
            {
                object[] values = (object[])rowBuffer.Values.Clone();
                for (int i = 0; i < Data.Fields.Count; i++)
                {
                    if (Data.Fields[i].FieldType == FieldType.OID)
                        values[i] = Data.NextObjectId;
                    else if (Data.Fields[i].FieldType == FieldType.GlobalID)
                        values[i] = FieldValues.NewGlobalId();
                }
                Data.NextObjectId++;
                Data.Rows.Add(values);
                return Row.For(this, values);
            }
        }

        /// <summary>
        /// useRecyclingCursor is ignored here, and each row is a separate copy taken when Search
        /// runs; in ArcGIS Pro a recycling cursor reuses one Row object on each MoveNext.
        /// </summary>
        public RowCursor Search(QueryFilter queryFilter = null, bool useRecyclingCursor = true)
        {
            lock (GdbStore.Sync)
            {
                return new RowCursor(Matching(queryFilter).Select(v => Row.For(this, v)).ToList());
            }
        }

        public Selection Select(QueryFilter queryFilter = null, SelectionType selectionType = SelectionType.ObjectID, SelectionOption selectionOption = SelectionOption.Normal)
        {
            lock (GdbStore.Sync)
            {
                int oidIndex = Data.IndexOf(FieldType.OID);
                var ids = selectionOption == SelectionOption.Empty ? new List<long>() : Matching(queryFilter).Select(v => Convert.ToInt64(v[oidIndex])).ToList();
                if (selectionOption == SelectionOption.OnlyOne && ids.Count > 1)
                    ids = ids.Take(1).ToList();
                return new Selection(ids);
            }
        }

        public long GetCount(QueryFilter queryFilter = null)
        {
            lock (GdbStore.Sync)
            {
                return Matching(queryFilter).Count;
            }
        }

        internal List<object[]> Matching(QueryFilter queryFilter)
        {
            Func<object[], bool> where = WhereClause.Parse(Data, queryFilter?.WhereClause);
            return Data.Rows.Where(where).ToList();
        }
    }

    public sealed class FeatureClass : Table
    {
        internal FeatureClass(GdbStore store, TableData data) : base(store, data) { }

        public new FeatureClassDefinition GetDefinition() => (FeatureClassDefinition)Definition.Of(Data);

        public new Feature CreateRow(RowBuffer rowBuffer) => (Feature)base.CreateRow(rowBuffer);
    }

    public sealed class RelationshipClass : Dataset
    {
        private readonly GdbStore _store;
        private readonly RelationshipData _data;

        internal RelationshipClass(GdbStore store, RelationshipData data) { _store = store; _data = data; }

        public override string GetName() => _data.Name;

        public RelationshipClassDefinition GetDefinition() => new RelationshipClassDefinition(_data);

        /// <summary>The destination rows whose foreign key holds the primary key of the given origin rows.</summary>
        public IReadOnlyList<Row> GetRowsRelatedToOriginRows(IEnumerable<long> originObjectIDs)
        {
            lock (GdbStore.Sync)
            {
                TableData origin = _store.Table(_data.Origin), destination = _store.Table(_data.Destination);
                if (origin == null || destination == null)
                    throw new Exceptions.GeodatabaseCatalogDatasetException($"A class of relationship class '{_data.Name}' is missing.");
                var rows = originObjectIDs.Select(origin.ByObjectId).Where(r => r != null).ToList();
                Table table = destination.IsFeatureClass ? new FeatureClass(_store, destination) : new Table(_store, destination);
                return _data.RelatedDestinationRows(_store, rows).Select(v => Row.For(table, v)).ToList();
            }
        }
    }

    public abstract class Definition : IDisposable
    {
        public abstract string GetName();
        public abstract DatasetType DatasetType { get; }
        public void Dispose() { }

        internal static TableDefinition Of(TableData data) => data.IsFeatureClass ? new FeatureClassDefinition(data) : new TableDefinition(data);
    }

    public class TableDefinition : Definition
    {
        internal TableDefinition(TableData data) { Data = data; }

        internal TableData Data { get; }

        public override string GetName() => Data.Name;
        public override DatasetType DatasetType => Data.IsFeatureClass ? DatasetType.FeatureClass : DatasetType.Table;
        public string GetAliasName() => Data.AliasName;
        public IReadOnlyList<Field> GetFields() => Data.Fields.ToList();

        /// <summary>The index of the field, compared case-insensitively, or -1.</summary>
        public int FindField(string name) => Data.FindField(name);
    }

    public sealed class FeatureClassDefinition : TableDefinition
    {
        internal FeatureClassDefinition(TableData data) : base(data) { }

        public string GetShapeField() => Data.Fields.First(f => f.FieldType == FieldType.Geometry).Name;
    }

    public sealed class RelationshipClassDefinition : Definition
    {
        private readonly RelationshipData _data;

        internal RelationshipClassDefinition(RelationshipData data) { _data = data; }

        public override string GetName() => _data.Name;
        public override DatasetType DatasetType => DatasetType.RelationshipClass;
    }
}
