// Stand-in for ArcGIS Pro: geodatabase connections and the in-memory geodatabase store, keyed by the normalised local path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data
{
    /// <summary>
    /// Connection paths, a connection-file reader and Geodatabase, which opens tables and
    /// relationship classes from a process-wide registry of in-memory stores keyed by normalised,
    /// case-insensitive path. Deleting a row cascades through composite relationship classes.
    /// </summary>
    public sealed class FileGeodatabaseConnectionPath
    {
        public FileGeodatabaseConnectionPath(Uri path) { Path = path ?? throw new ArgumentNullException(nameof(path)); }
        public Uri Path { get; }
    }

    public sealed class DatabaseConnectionFile
    {
        public DatabaseConnectionFile(Uri path) { Path = path ?? throw new ArgumentNullException(nameof(path)); }
        public Uri Path { get; }
    }

    public enum EnterpriseDatabaseType { Unknown, Oracle, Informix, SQLServer, PostgreSQL, DB2, SQLite, Hana }

    public sealed class DatabaseConnectionProperties
    {
        public DatabaseConnectionProperties(EnterpriseDatabaseType dbms) { DBMS = dbms; }
        public EnterpriseDatabaseType DBMS { get; }
    }

    public static class DatabaseClient
    {
        /// <summary>Reads the platform from the connection file: in this stand-in a text file with a line DBMS=&lt;type&gt; (e.g. DBMS=PostgreSQL).</summary>
        public static DatabaseConnectionProperties GetDatabaseConnectionProperties(DatabaseConnectionFile connectionFile)
        {
            string path = connectionFile.Path.LocalPath;
            if (!File.Exists(path))
                throw new GeodatabaseNotFoundOrOpenedException($"The connection file '{path}' was not found.");
            // Only DBMS is filled in here, from a DBMS= line of a text file; in ArcGIS Pro the
            // properties also carry the instance, database, user and other settings of the
            // connection file.
            string line = File.ReadLines(path).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("DBMS=", StringComparison.OrdinalIgnoreCase));
            if (line == null || !Enum.TryParse(line.Substring(5).Trim(), true, out EnterpriseDatabaseType dbms))
                throw new GeodatabaseEnterpriseException($"The connection file '{path}' names no database platform.");
            return new DatabaseConnectionProperties(dbms);
        }
    }

    public sealed class ServiceConnectionProperties
    {
        public ServiceConnectionProperties(Uri url) { URL = url ?? throw new ArgumentNullException(nameof(url)); }
        public Uri URL { get; }
    }

    public sealed class Geodatabase : IDisposable
    {
        private readonly Uri _path;

        public Geodatabase(FileGeodatabaseConnectionPath connectionPath) : this(connectionPath.Path) { }

        public Geodatabase(DatabaseConnectionFile connectionFile) : this(connectionFile.Path) { }

        private Geodatabase(Uri path)
        {
            WorkerThread.Check();
            _path = path;
            Store = GdbStore.Open(path.LocalPath);
        }

        internal GdbStore Store { get; }

        public Uri GetPath() => _path;

        public T OpenDataset<T>(string name) where T : Dataset
        {
            lock (GdbStore.Sync)
            {
                if (typeof(T) == typeof(RelationshipClass))
                    return (T)(Dataset)new RelationshipClass(Store, Store.Relationship(name) ?? throw NotFound(name));
                TableData data = Store.Table(name) ?? throw NotFound(name);
                if (typeof(T) == typeof(FeatureClass) && !data.IsFeatureClass)
                    throw new InvalidOperationException($"'{name}' is a table, not a feature class.");
                Table table = data.IsFeatureClass ? new FeatureClass(Store, data) : new Table(Store, data);
                return table as T ?? throw new InvalidOperationException($"'{name}' cannot be opened as {typeof(T).Name}.");
            }
        }

        public T GetDefinition<T>(string name) where T : Definition
        {
            lock (GdbStore.Sync)
            {
                if (typeof(T) == typeof(RelationshipClassDefinition))
                    return (T)(Definition)new RelationshipClassDefinition(Store.Relationship(name) ?? throw NotFound(name));
                TableData data = Store.Table(name) ?? throw NotFound(name);
                if (typeof(T) == typeof(FeatureClassDefinition) && !data.IsFeatureClass)
                    throw new InvalidOperationException($"'{name}' is a table, not a feature class.");
                return Definition.Of(data) as T ?? throw new InvalidOperationException($"'{name}' has no {typeof(T).Name}.");
            }
        }

        /// <summary>The definitions of one kind: tables (without feature classes), feature classes or relationship classes.</summary>
        public IReadOnlyList<T> GetDefinitions<T>() where T : Definition
        {
            lock (GdbStore.Sync)
            {
                if (typeof(T) == typeof(RelationshipClassDefinition))
                    return Store.Relationships.Select(r => (T)(Definition)new RelationshipClassDefinition(r)).ToList();
                bool featureClasses = typeof(T) == typeof(FeatureClassDefinition);
                return Store.Tables.Where(t => t.IsFeatureClass == featureClasses).Select(t => (T)(Definition)Definition.Of(t)).ToList();
            }
        }

        /// <summary>
        /// Dispose does nothing here, unlike ArcGIS Pro, where it closes the connection to the
        /// geodatabase.
        /// </summary>
        public void Dispose() { }

        private static GeodatabaseCatalogDatasetException NotFound(string name) =>
            new GeodatabaseCatalogDatasetException($"The dataset '{name}' was not found.");
    }

    /// <summary>The contents of one geodatabase; all geodatabases live in a static registry keyed by their normalised path.</summary>
    internal sealed class GdbStore
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<string, GdbStore> _registry = new Dictionary<string, GdbStore>(StringComparer.OrdinalIgnoreCase);

        private GdbStore(string path) { Path = path; }

        internal string Path { get; }
        internal List<TableData> Tables { get; } = new List<TableData>();
        internal List<RelationshipData> Relationships { get; } = new List<RelationshipData>();

        internal static string Normalize(string path) => System.IO.Path.GetFullPath(path).TrimEnd('/', '\\');

        internal TableData Table(string name) => Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        internal RelationshipData Relationship(string name) => Relationships.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        internal bool NameTaken(string name) => Table(name) != null || Relationship(name) != null;

        /// <summary>The registered geodatabase at path; a folder or file on disk that is not registered yet opens as an empty one.</summary>
        internal static GdbStore Open(string path)
        {
            lock (Sync)
            {
                string key = Normalize(path);
                if (_registry.TryGetValue(key, out GdbStore store))
                    return store;
                // Any existing folder or file opens as an empty geodatabase here, unlike ArcGIS
                // Pro, which fails on a path that is not a geodatabase.
                if (!Directory.Exists(key) && !File.Exists(key))
                    throw new GeodatabaseNotFoundOrOpenedException($"The geodatabase '{path}' was not found or could not be opened.");
                return _registry[key] = new GdbStore(key);
            }
        }

        internal static GdbStore Find(string path)
        {
            lock (Sync)
            {
                return _registry.TryGetValue(Normalize(path), out GdbStore store) ? store : null;
            }
        }

        /// <summary>Registers an empty geodatabase at path, in place of any earlier one.</summary>
        internal static GdbStore Create(string path)
        {
            lock (Sync)
            {
                string key = Normalize(path);
                return _registry[key] = new GdbStore(key);
            }
        }

        internal static void Remove(string path)
        {
            lock (Sync)
            {
                _registry.Remove(Normalize(path));
            }
        }

        /// <summary>Deletes a row and, through composite relationship classes, the rows related to it.</summary>
        internal void DeleteRow(TableData table, object[] values)
        {
            if (!table.Rows.Remove(values))
                return;
            foreach (RelationshipData rel in Relationships.Where(r => r.Composite && string.Equals(r.Origin, table.Name, StringComparison.OrdinalIgnoreCase)))
            {
                TableData dest = Table(rel.Destination);
                if (dest == null || table.FindField(rel.OriginPrimaryKey) < 0 || dest.FindField(rel.OriginForeignKey) < 0)
                    continue;
                foreach (object[] related in rel.RelatedDestinationRows(this, new[] { values }).ToList())
                    DeleteRow(dest, related);
            }
        }
    }

    internal sealed class TableData
    {
        internal string Name { get; set; }
        internal string AliasName { get; set; }
        internal List<Field> Fields { get; } = new List<Field>();
        internal bool IsFeatureClass { get; set; }
        internal GeometryType ShapeType { get; set; }
        internal SpatialReference SpatialReference { get; set; }
        internal bool HasZ { get; set; }
        internal List<object[]> Rows { get; } = new List<object[]>();
        internal int NextObjectId { get; set; } = 1;

        internal int FindField(string name) => Fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        internal int IndexOf(FieldType type) => Fields.FindIndex(f => f.FieldType == type);

        internal object[] ByObjectId(long oid)
        {
            int i = IndexOf(FieldType.OID);
            return Rows.FirstOrDefault(r => Convert.ToInt64(r[i]) == oid);
        }

        internal TableData Copy(string name)
        {
            var copy = new TableData
            {
                Name = name, AliasName = AliasName, IsFeatureClass = IsFeatureClass, ShapeType = ShapeType,
                SpatialReference = SpatialReference, HasZ = HasZ, NextObjectId = NextObjectId
            };
            copy.Fields.AddRange(Fields);
            copy.Rows.AddRange(Rows.Select(r => (object[])r.Clone()));
            return copy;
        }
    }

    internal sealed class RelationshipData
    {
        internal string Name { get; set; }
        internal string Origin { get; set; }
        internal string Destination { get; set; }
        internal string OriginPrimaryKey { get; set; }
        internal string OriginForeignKey { get; set; }
        internal bool Composite { get; set; }
        internal string Cardinality { get; set; }

        internal RelationshipData Copy() => (RelationshipData)MemberwiseClone();

        /// <summary>Destination rows whose foreign key matches the origin rows' primary key.</summary>
        internal IEnumerable<object[]> RelatedDestinationRows(GdbStore store, IEnumerable<object[]> originRows)
        {
            TableData origin = store.Table(Origin), dest = store.Table(Destination);
            int pk = origin?.FindField(OriginPrimaryKey) ?? -1, fk = dest?.FindField(OriginForeignKey) ?? -1;
            if (pk < 0 || fk < 0)
                throw new GeodatabaseFieldException($"The keys of relationship class '{Name}' are missing.");
            var keys = originRows.Select(r => r[pk]).Where(k => k != null).ToList();
            return dest.Rows.Where(r => keys.Any(k => FieldValues.KeysEqual(k, r[fk])));
        }
    }
}
