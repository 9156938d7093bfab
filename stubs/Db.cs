// Stand-in for the host application's database layer (Quest.Toad.Db, Quest.Toad.Trl, Quest.FastData).
// It does the real work on SQLite: a connection is a folder and each *.db file in it is a schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Quest.FastData;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Trl;
using Quest.Toad.Util;

namespace Quest.Toad.Db
{
    public interface IConnection
    {
        ConnectMediator ConnectOptions { get; }
        string DefaultSchema { get; }
    }

    public enum ConnectionType { Main, Bell }

    public class DatabaseVersion
    {
        readonly Version version;

        public DatabaseVersion(string text) { version = new Version(text); }

        public int Major => version.Major;
        public int Minor => version.Minor;
        public int Build => version.Build;
        public int Revision => version.Revision;
    }

    /// <summary>
    /// A database provider; a type asked for the first time is registered, SQLite is there from the start.
    /// </summary>
    public class Provider
    {
        static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();

        static Provider() { Instance("SQLite"); }

        public string Name { get; private set; }

        /// <summary>The host's database image, the first of Global.ImageList.</summary>
        public int ImageIndex => 0;

        public static IEnumerable<Provider> All => providers.Values;

        public static Provider Instance(string type)
        {
            Provider provider;
            if (!providers.TryGetValue(type, out provider))
                providers[type] = provider = new Provider { Name = type };
            return provider;
        }

        public static string ConnectionTrl(ConnectMediator options) => options.ProviderType.ToLowerInvariant() + "://" + options.Identifier;
    }

    public class Facility
    {
        public Provider Parent { get; set; }
    }

    public static class FacilityFactory
    {
        /// <summary>Every provider offers every facility in this stand-in.</summary>
        public static Facility[] GetFacilities(string path) => Provider.All.Select(p => new Facility { Parent = p }).ToArray();
    }

    public class SchemaTrl
    {
        readonly string folder;

        public SchemaTrl(string folder) { this.folder = folder; }

        /// <summary>The *.db files of the folder by name; a name starting with "sqlite_" is a system object.</summary>
        public IEnumerable<ITrl> GetTrls() => Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension)
            .OrderBy(name => name, StringComparer.Ordinal).Select(name => new SchemaFile(name));

        class SchemaFile : ITrl
        {
            public SchemaFile(string name) { Name = name; }
            public string Name { get; private set; }
            public bool SystemObject() => Name.StartsWith("sqlite_");
        }
    }

    public class Connection : IConnection
    {
        readonly Dictionary<IDbConnection, IDbTransaction> transactions = new Dictionary<IDbConnection, IDbTransaction>();

        public Connection(ConnectMediator options)
        {
            if (!Directory.Exists(options.Identifier))
                throw new DirectoryNotFoundException("No connection folder " + options.Identifier);
            ConnectOptions = options;
            Open = true;
        }

        public ConnectMediator ConnectOptions { get; private set; }
        public string Name => ConnectOptions.Identifier;
        public bool Open { get; private set; }
        public string Type => ConnectOptions.ProviderType;
        public SchemaTrl SchemaTrl => new SchemaTrl(ConnectOptions.Identifier);
        public ITrlScheme Scheme => TrlScheme.SchemeHandler(TrlParser.GetScheme(Provider.ConnectionTrl(ConnectOptions)));
        public string DefaultSchema => SchemaTrl.GetTrls().Select(trl => trl.Name).FirstOrDefault();

        public DatabaseVersion Version
        {
            get
            {
                using (IDbConnection handle = Db())
                    return new DatabaseVersion((string)Command(handle, "SELECT sqlite_version()", null).ExecuteScalar());
            }
        }

        public IDbConnection Db() => Db(ConnectionType.Main);

        /// <summary>A new handle on the default schema.</summary>
        public IDbConnection Db(ConnectionType type)
        {
            IDbConnection handle = new SqliteConnection(Source(DefaultSchema));
            handle.Open();
            return handle;
        }

        string Source(string schema) => "Data Source=" + Path.Combine(ConnectOptions.Identifier, schema + ".db");

        public string ParameterName(string name) => "@" + name;

        public string CurrentSchema(IDbConnection handle) => Path.GetFileNameWithoutExtension(handle.ConnectionString);

        /// <summary>Reopens the handle on another schema file; its uncommitted work is rolled back.</summary>
        public void ChangeSchema(IDbConnection handle, string schema)
        {
            if (!File.Exists(Path.Combine(ConnectOptions.Identifier, schema + ".db")))
                throw new ArgumentException("No schema " + schema + " in " + Name);
            bool manual = transactions.ContainsKey(handle);
            End(handle, false, false);
            handle.Close();
            handle.ConnectionString = Source(schema);
            handle.Open();
            if (manual)
                SetConnectionAutoCommit(handle, false);
        }

        /// <summary>With auto-commit off the handle always has a transaction open.</summary>
        public void SetConnectionAutoCommit(IDbConnection handle, bool autoCommit)
        {
            if (autoCommit)
                End(handle, true, false);
            else if (!transactions.ContainsKey(handle))
                transactions[handle] = handle.BeginTransaction();
        }

        public void CommitConnection(IDbConnection handle) => End(handle, true, true);

        public void RollbackConnection(IDbConnection handle) => End(handle, false, true);

        /// <summary>Ends the handle's transaction, if it has one, and opens the next when asked.</summary>
        void End(IDbConnection handle, bool commit, bool again)
        {
            IDbTransaction transaction;
            if (!transactions.TryGetValue(handle, out transaction))
                return;
            if (commit)
                transaction.Commit();
            else
                transaction.Rollback();
            transactions.Remove(handle);
            if (again)
                transactions[handle] = handle.BeginTransaction();
        }

        public void Release(IDbConnection handle)
        {
            End(handle, false, false);
            handle.Dispose();
        }

        public void Close()
        {
            Open = false;
            Global.Connections.Remove(this);
        }

        DbCommand Command(IDbConnection handle, string sql, IDataParameter[] parameters)
        {
            IDbCommand command = handle.CreateCommand();
            command.CommandText = sql;
            IDbTransaction transaction;
            if (transactions.TryGetValue(handle, out transaction))
                command.Transaction = transaction;
            foreach (IDataParameter parameter in parameters ?? new IDataParameter[0])
                command.Parameters.Add(parameter);
            return (DbCommand)command;
        }

        public int Execute(IDbConnection handle, string sql, params IDataParameter[] parameters) => Command(handle, sql, parameters).ExecuteNonQuery();

        public IDataReader Query(IDbConnection handle, string sql, params IDataParameter[] parameters) => Command(handle, sql, parameters).ExecuteReader();

        public IFastDataAdapter Adapter(IDbConnection handle, string sql, params IDataParameter[] parameters) => new FastDataAdapter(Command(handle, sql, parameters));
    }

    public static class ConnectionFacade
    {
        /// <summary>Opens a connection and adds it to the host's open connections.</summary>
        public static Connection GetConnection(ConnectMediator options, bool silent, IWin32Window owner)
        {
            Connection connection = new Connection(options);
            Global.Connections.Add(connection);
            return connection;
        }
    }
}

namespace Quest.FastData
{
    public class FastTable : DataTable { }

    public interface IFastDataAdapter
    {
        int Fill(DataTable table);
    }

    class FastDataAdapter : DbDataAdapter, IFastDataAdapter
    {
        public FastDataAdapter(DbCommand command) { SelectCommand = command; }
    }
}

namespace Quest.Toad.Trl
{
    public interface ITrl
    {
        string Name { get; }
        bool SystemObject();
    }

    public interface ITrlScheme
    {
        string SchemaLabel { get; }
    }

    public static class TrlParser
    {
        /// <summary>The scheme of a TRL such as "sqlite://folder".</summary>
        public static string GetScheme(string trl)
        {
            int end = trl.IndexOf("://", StringComparison.Ordinal);
            if (end <= 0)
                throw new ArgumentException("Not a TRL: " + trl);
            return trl.Substring(0, end);
        }
    }

    public class TrlScheme : ITrlScheme
    {
        public string SchemaLabel { get; private set; }

        public static ITrlScheme SchemeHandler(string scheme)
        {
            if (scheme != "sqlite")
                throw new ArgumentException("No handler for scheme " + scheme);
            return new TrlScheme { SchemaLabel = "Database file" };
        }
    }
}
