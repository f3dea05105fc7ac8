// Stand-in for Zenranix Studio Pro's modeler: the MPR file format (Zenranix.Modeler.Storage).
// An MPR is a SQLite database: _MetaData(_ProductVersion, _FormatVersion) and Unit(UnitID, ContainerID,
// ContainmentName, ContentsHash, ContentsConflicts, Contents). V1 keeps each unit's JSON in Unit.Contents;
// V2 writes it to mprcontents/<id[0..2]>/<id[2..4]>/<id>.mxunit beside the .mpr.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenranix.Modeler.Storage
{
    public enum DatabaseFormat
    {
        Unknown = 0,
        V1 = 1,
        V2 = 2,
        Binary = V1,
        Mpr = V2,
        Default = V2
    }

    public record Metadata
    {
        public string ProductVersion { get; init; }
        public DatabaseFormat FormatVersion { get; init; }
        public DatabaseFormat DatabaseFormat => FormatVersion;
    }

    /// <summary>One row of the Unit table with its contents parsed.</summary>
    public class UnitRecord
    {
        public Guid UnitID { get; set; }
        public Guid ContainerID { get; set; }
        public string ContainmentName { get; set; }
        public List<string> ContentsConflicts { get; set; } = new List<string>();
        public JObject Contents { get; set; }
    }

    /// <summary>Reads and writes MPR files.</summary>
    public static class MprFile
    {
        public static Metadata ReadMetadata(string path)
        {
            using var connection = Open(path, SqliteOpenMode.ReadOnly);
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT _ProductVersion, _FormatVersion FROM _MetaData";
            using var reader = command.ExecuteReader();
            if (!reader.Read())
            {
                throw new InvalidDataException($"'{path}' holds no metadata.");
            }
            return new Metadata { ProductVersion = reader.GetString(0), FormatVersion = (DatabaseFormat)reader.GetInt32(1) };
        }

        public static List<UnitRecord> ReadUnits(string path, bool loadContents = true)
        {
            var format = ReadMetadata(path).FormatVersion;
            var units = new List<UnitRecord>();
            using var connection = Open(path, SqliteOpenMode.ReadOnly);
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT UnitID, ContainerID, ContainmentName, ContentsConflicts, Contents FROM Unit";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var unit = new UnitRecord
                {
                    UnitID = Guid.Parse(reader.GetString(0)),
                    ContainerID = Guid.Parse(reader.GetString(1)),
                    ContainmentName = reader.GetString(2),
                    ContentsConflicts = reader.IsDBNull(3) || reader.GetString(3) == ""
                        ? new List<string>()
                        : JsonConvert.DeserializeObject<List<string>>(reader.GetString(3))
                };
                if (loadContents)
                {
                    var json = format == DatabaseFormat.V1
                        ? Encoding.UTF8.GetString((byte[])reader.GetValue(4))
                        : File.ReadAllText(UnitFilePath(path, unit.UnitID), Encoding.UTF8);
                    unit.Contents = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                }
                units.Add(unit);
            }
            return units;
        }

        /// <summary>Writes a new MPR at the path, replacing what is there.</summary>
        public static void Create(string path, Metadata metadata, IEnumerable<UnitRecord> units)
        {
            SqliteConnection.ClearAllPools();
            File.Delete(path);
            var contentsDir = ContentsDirectory(path);
            if (Directory.Exists(contentsDir))
            {
                Directory.Delete(contentsDir, true);
            }
            using (var connection = Open(path, SqliteOpenMode.ReadWriteCreate))
            {
                Execute(connection, "CREATE TABLE _MetaData(_ProductVersion TEXT, _FormatVersion INTEGER)");
                Execute(connection, "CREATE TABLE Unit(UnitID TEXT PRIMARY KEY, ContainerID TEXT, ContainmentName TEXT, ContentsHash TEXT, ContentsConflicts TEXT, Contents BLOB)");
                Execute(connection, "INSERT INTO _MetaData VALUES ($version, $format)",
                    ("$version", metadata.ProductVersion), ("$format", (int)metadata.FormatVersion));
            }
            SaveUnits(path, units);
        }

        /// <summary>Inserts or replaces the given units, in the file's own format.</summary>
        public static void SaveUnits(string path, IEnumerable<UnitRecord> units)
        {
            var format = ReadMetadata(path).FormatVersion;
            using var connection = Open(path, SqliteOpenMode.ReadWrite);
            using var transaction = connection.BeginTransaction();
            foreach (var unit in units)
            {
                var bytes = Encoding.UTF8.GetBytes(unit.Contents.ToString(Formatting.None));
                if (format == DatabaseFormat.V2)
                {
                    var unitFile = UnitFilePath(path, unit.UnitID);
                    Directory.CreateDirectory(Path.GetDirectoryName(unitFile)!);
                    File.WriteAllBytes(unitFile, bytes);
                }
                Execute(connection, "INSERT OR REPLACE INTO Unit VALUES ($id, $container, $containment, $hash, $conflicts, $contents)",
                    ("$id", unit.UnitID.ToString()), ("$container", unit.ContainerID.ToString()), ("$containment", unit.ContainmentName),
                    ("$hash", System.Convert.ToBase64String(SHA256.HashData(bytes))),
                    ("$conflicts", unit.ContentsConflicts.Count == 0 ? null : JsonConvert.SerializeObject(unit.ContentsConflicts)),
                    ("$contents", format == DatabaseFormat.V1 ? bytes : null));
            }
            transaction.Commit();
        }

        /// <summary>Removes the given units from the file.</summary>
        public static void DeleteUnits(string path, IEnumerable<Guid> unitIds)
        {
            using var connection = Open(path, SqliteOpenMode.ReadWrite);
            foreach (var unitId in unitIds)
            {
                Execute(connection, "DELETE FROM Unit WHERE UnitID = $id", ("$id", unitId.ToString()));
                File.Delete(UnitFilePath(path, unitId));
            }
        }

        public static void SetProductVersion(string path, string productVersion)
        {
            using var connection = Open(path, SqliteOpenMode.ReadWrite);
            Execute(connection, "UPDATE _MetaData SET _ProductVersion = $version", ("$version", productVersion));
        }

        private static string ContentsDirectory(string mprPath) =>
            Path.Combine(Path.GetDirectoryName(Path.GetFullPath(mprPath))!, "mprcontents");

        private static string UnitFilePath(string mprPath, Guid unitId)
        {
            var id = unitId.ToString();
            return Path.Combine(ContentsDirectory(mprPath), id.Substring(0, 2), id.Substring(2, 2), id + ".mxunit");
        }

        private static SqliteConnection Open(string path, SqliteOpenMode mode)
        {
            if (mode != SqliteOpenMode.ReadWriteCreate && !File.Exists(path))
            {
                throw new FileNotFoundException($"The file '{path}' does not exist.", path);
            }
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        private static void Execute(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            command.ExecuteNonQuery();
        }
    }
}
