// Stand-ins for the host program's data sources, which are not here: a PostGIS database on a real
// PostgreSQL server (Npgsql) and a SpatiaLite project as a real SQLite file (Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.Constants;
using LANNOLOR.Welrilio.DataModule.Interface.DataConstants;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using Mono.Data.Sqlite;
using Npgsql;

namespace Welrilio.StandInShell
{
    public class Scenario : IScenario, IScenarioManager
    {
        public string Name { get { return "Base"; } }
        public IScenario ActiveScenario { get { return this; } }
    }

    /// <summary>What both data sources share: one open connection at a time.</summary>
    public abstract class DataSource
    {
        public IDbConnection DbConnection { get; private set; }
        public string ProjectionString { get { return "EPSG:" + DataSourceConstants.DefaultSrid; } }
        public MUModelOption ActiveModel { get; set; }
        public IScenarioManager ScenarioManager { get; } = new Scenario();

        public bool OpenDatabase()
        {
            CloseDatabase();
            DbConnection = Connect();
            DbConnection.Open();
            return true;
        }

        public void CloseDatabase()
        {
            if (DbConnection != null)
                DbConnection.Dispose();
            DbConnection = null;
        }

        protected abstract IDbConnection Connect();
    }

    public class SpatiaLiteDataSource : DataSource, IDataSourceSpatiaLite
    {
        public string DbFileName { get; set; }

        /// <summary>No write access while the file is read-only.</summary>
        public bool HasWriteAccess
        {
            get { return (File.GetAttributes(DbFileName) & FileAttributes.ReadOnly) == 0; }
        }

        protected override IDbConnection Connect()
        {
            bool readOnly = File.Exists(DbFileName) && !HasWriteAccess;
            return new SqliteConnection("Data Source=" + DbFileName + ";Version=3" + (readOnly ? ";Read Only=True" : ""));
        }

        /// <summary>Clears the file's read-only flag and opens it again for writing.</summary>
        public bool EnableWriteAccess()
        {
            File.SetAttributes(DbFileName, File.GetAttributes(DbFileName) & ~FileAttributes.ReadOnly);
            return OpenDatabase();
        }
    }

    public class PostGisDataSource : DataSource, IDataSourcePostGIS
    {
        private static readonly Dictionary<DbTablesAndFields.DbTableNames, string> TableColumns = new Dictionary<DbTablesAndFields.DbTableNames, string>
        {
            { DbTablesAndFields.DbTableNames.msm_Node, "TypeNo integer, Diameter double precision, InvertLevel double precision, geometry geometry(Point, {0})" },
            { DbTablesAndFields.DbTableNames.msm_Link, "TypeNo integer, Diameter double precision, length double precision, _FromNodeID varchar(40), _ToNodeID varchar(40), geometry geometry(LineString, {0})" },
            { DbTablesAndFields.DbTableNames.msm_Catchment, "geometry geometry(Polygon, {0})" },
            { DbTablesAndFields.DbTableNames.mw_Junction, "TypeNo integer, Elev double precision, Z double precision, geometry geometry(Point, {0})" },
            { DbTablesAndFields.DbTableNames.mw_Pipe, "Diameter double precision, Thickness double precision, _FromNodeID varchar(40), _ToNodeID varchar(40), geometry geometry(LineString, {0})" },
            { DbTablesAndFields.DbTableNames.mw_PumpStation, "geometry geometry(Polygon, {0})" },
        };

        public string DbServer { get; set; }
        public int DbPort { get; set; }
        public string DbName { get; set; }
        public string DbUsername { get; set; }
        public string DbPasswd { get; set; }
        public int SRID { get { return DataSourceConstants.DefaultSrid; } }

        /// <summary>No write access while the session's transactions default to read-only.</summary>
        public bool HasWriteAccess
        {
            get { return (string)Scalar("SHOW default_transaction_read_only") == "off"; }
        }

        public bool HasConnectionString()
        {
            return !string.IsNullOrEmpty(DbServer) && !string.IsNullOrEmpty(DbName);
        }

        protected override IDbConnection Connect()
        {
            return new NpgsqlConnection(ConnectionString(DbName));
        }

        public bool EnableWriteAccess()
        {
            ExecuteSqlNonQuery("SET default_transaction_read_only = off", null);
            return HasWriteAccess;
        }

        /// <summary>Creates the database, with PostGIS, on the server.</summary>
        public void CreateDatabase()
        {
            using (var server = new NpgsqlConnection(ConnectionString("postgres")))
            {
                server.Open();
                using (var create = new NpgsqlCommand("CREATE DATABASE " + Quote(DbName), server))
                    create.ExecuteNonQuery();
            }
            OpenDatabase();
            ExecuteSqlNonQuery("CREATE EXTENSION IF NOT EXISTS postgis", null);
            CloseDatabase();
        }

        public void CreateAllTables(int srid, string projectionString, bool dropExisting)
        {
            foreach (var table in TableColumns)
            {
                if (dropExisting)
                    ExecuteSqlNonQuery("DROP TABLE IF EXISTS " + table.Key, null);
                ExecuteSqlNonQuery(string.Format("CREATE TABLE {0} (MUID varchar(40) NOT NULL, AltID integer, Active integer, {1})",
                    table.Key, string.Format(table.Value, srid < 0 ? SRID : srid)), null);
            }
        }

        public int ExecuteSqlNonQuery(string sql, Dictionary<string, object> parameters)
        {
            using (var command = new NpgsqlCommand(sql, (NpgsqlConnection)DbConnection))
            {
                if (parameters != null)
                    foreach (var parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Commits of this session no longer wait for the disk.</summary>
        public void EnableFastWriteOptmizations() { ExecuteSqlNonQuery("SET synchronous_commit = off", null); }
        public void DisableFastWriteOptmizations() { ExecuteSqlNonQuery("SET synchronous_commit = on", null); }

        public void DropIndices() { ForEachTable("DROP INDEX IF EXISTS {0}_muid_idx"); }
        public void AddIndices() { ForEachTable("CREATE INDEX IF NOT EXISTS {0}_muid_idx ON {0} (MUID)"); }
        public void DisableSpatialIndices() { ForEachTable("DROP INDEX IF EXISTS {0}_geometry_idx"); }
        public void ReCreateSpatialIndices() { ForEachTable("CREATE INDEX IF NOT EXISTS {0}_geometry_idx ON {0} USING GIST (geometry)"); }

        private void ForEachTable(string sqlFormat)
        {
            foreach (DbTablesAndFields.DbTableNames table in TableColumns.Keys)
                ExecuteSqlNonQuery(string.Format(sqlFormat, table), null);
        }

        private object Scalar(string sql)
        {
            using (var command = new NpgsqlCommand(sql, (NpgsqlConnection)DbConnection))
                return command.ExecuteScalar();
        }

        private string ConnectionString(string database)
        {
            return new NpgsqlConnectionStringBuilder
            {
                Host = DbServer, Port = DbPort, Database = database, Username = DbUsername, Password = DbPasswd
            }.ConnectionString;
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
