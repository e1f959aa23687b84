// Stand-in for ArcGIS Pro: schema descriptions and the SchemaBuilder that creates tables and feature classes in the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data.DDL
{
    public class FieldDescription
    {
        public FieldDescription(string name, FieldType fieldType)
        {
            Name = name; FieldType = fieldType;
        }

        public string Name { get; set; }
        public string AliasName { get; set; }
        public FieldType FieldType { get; set; }
        public int Length { get; set; }

        public static FieldDescription CreateObjectIDField() => new FieldDescription("OBJECTID", FieldType.OID);

        public static FieldDescription CreateGlobalIDField() => new FieldDescription("GlobalID", FieldType.GlobalID);

        public static FieldDescription CreateStringField(string name, int length) => new FieldDescription(name, FieldType.String) { Length = length };

        internal Field ToField() => new Field(Name, AliasName, FieldType, Length);
    }

    public class ShapeDescription
    {
        public ShapeDescription(GeometryType geometryType, SpatialReference spatialReference)
        {
            GeometryType = geometryType; SpatialReference = spatialReference;
        }

        public GeometryType GeometryType { get; }
        public SpatialReference SpatialReference { get; }
        public bool HasZ { get; set; }
    }

    public class TableDescription
    {
        public string Name { get; protected set; }
        public TableDescription(string name, IEnumerable<FieldDescription> fieldDescriptions)
        {
            Name = name; FieldDescriptions = fieldDescriptions.ToList();
        }

        public string AliasName { get; set; }
        public IReadOnlyList<FieldDescription> FieldDescriptions { get; }
    }

    public class FeatureClassDescription : TableDescription
    {
        public FeatureClassDescription(string name, IEnumerable<FieldDescription> fieldDescriptions, ShapeDescription shapeDescription) : base(name, fieldDescriptions)
        {
            ShapeDescription = shapeDescription;
        }

        public ShapeDescription ShapeDescription { get; }
    }

    /// <summary>Collects create operations; Build applies them all, or none when one of them fails.</summary>
    public class SchemaBuilder
    {
        private readonly Geodatabase _geodatabase;
        private readonly List<TableDescription> _operations = new List<TableDescription>();
        private readonly List<string> _errors = new List<string>();

        public SchemaBuilder(Geodatabase geodatabase) { _geodatabase = geodatabase; }

        public IReadOnlyList<string> ErrorMessages => _errors;

        /// <summary>
        /// Create returns nothing in this stub, unlike ArcGIS Pro, where it returns a token for the
        /// dataset it queues.
        /// </summary>
        public void Create(TableDescription tableDescription) => _operations.Add(tableDescription);

        /// <summary>
        /// This stub's Build runs on any thread, unlike ArcGIS Pro, where Build must be called on
        /// the worker thread of QueuedTask.Run.
        /// </summary>
        public bool Build()
        {
            _errors.Clear();
            GdbStore store = _geodatabase.Store;
            lock (GdbStore.Sync)
            {
                var names = new HashSet<string>(store.Tables.Select(t => t.Name).Concat(store.Relationships.Select(r => r.Name)), StringComparer.OrdinalIgnoreCase);
                foreach (var td in _operations)
                {
                    if (string.IsNullOrWhiteSpace(td.Name))
                        _errors.Add("A dataset name is empty.");
                    else if (!names.Add(td.Name))
                        _errors.Add($"The dataset '{td.Name}' already exists.");
                    else
                    {
                        var dup = td.FieldDescriptions.GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
                        if (dup != null)
                            _errors.Add($"The field '{dup.Key}' appears twice in '{td.Name}'.");
                    }
                }
                if (_errors.Count > 0)
                    return false;

                foreach (var td in _operations)
                {
                    var data = new TableData { Name = td.Name, AliasName = td.AliasName ?? td.Name };
                    data.Fields.AddRange(td.FieldDescriptions.Select(f => f.ToField()));
                    if (td is FeatureClassDescription fcd)
                    {
                        data.IsFeatureClass = true;
                        data.ShapeType = fcd.ShapeDescription.GeometryType;
                        data.SpatialReference = fcd.ShapeDescription.SpatialReference;
                        data.HasZ = fcd.ShapeDescription.HasZ;
                        data.Fields.Add(new Field("Shape", "Shape", FieldType.Geometry, 0));
                    }
                    store.Tables.Add(data);
                }
                _operations.Clear();
                return true;
            }
        }
    }
}
