/*
 * Declares a database connection as the add-on sees it: its identity and labels, the handles it
 * lends out, and the calls that run SQL on a handle. The grid dashboard takes a handle with
 * GetConnection, switches it with ChangeSchema, fills a table through Adapter, and returns it with
 * ReleaseConnection in a finally block, so the handle goes back even when the query throws.
 */
using System.Data;
using System.Drawing;

namespace Torritix.Toad.Interface
{
    /// <summary>
    /// A connection of the host's connection tree, opened on first use.
    /// </summary>
    public interface IToadConnection
    {
        string Description { get; }
        string Name { get; }
        Image Image { get; }
        Image CategoryImage { get; }
        /// <summary>
        /// The saved model and the wizard find a connection among the available ones by plain
        /// string equality on this value.
        /// </summary>
        string Identifier { get; }
        string[] ParentGroups { get; }
        string ConnectionType { get; }
        System.Version DatabaseVersion { get; }
        ConnectionState State { get; }
        /// <summary>
        /// The wizard uses this when a connection is checked but none of its schemas is.
        /// </summary>
        string DefaultSchema { get; }
        string SchemaLabel { get; }
        IDbConnection GetTemporaryConnection();
        IDbConnection GetConnection();
        IDataParameter CreateParameter(IDbCommand command, string name);
        void ReleaseConnection(IDbConnection connection);
        void Close();
        string[] GetSchemaList(bool systemObjects);
        string CurrrentSchema(IDbConnection connection);
        void ChangeSchema(IDbConnection connection, string schema);
        void SetAutoCommit(IDbConnection connection, bool autoCommit);
        void CommitConnection(IDbConnection connection);
        void RollbackConnection(IDbConnection connection);
        int Execute(IDbConnection connection, string sql, params IDataParameter[] parameters);
        IDataReader Query(IDbConnection connection, string sql, params IDataParameter[] parameters);
        Quest.FastData.IFastDataAdapter Adapter(IDbConnection connection, string sql, params IDataParameter[] parameters);
    }
}
