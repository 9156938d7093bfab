/*
 * Wraps a connection-manager node and attaches it lazily to a live host connection, exposing it
 * through IToadConnection. Members that need a live connection call OpenIfNotOpen first. That
 * method reuses an already open connection from Global.Connections with matching connect options,
 * or opens a new one and records that it did so; Close only closes connections opened this way.
 * Descriptive members (name, images, identifier, parent groups) read the node's connect options
 * without connecting. The IDbConnection helpers forward to the current host connection.
 * OpenIfNotOpen, State, Close and SchemaLabel take lockObj around the connection fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Torritix.Toad.Interface;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Grouping;
using Quest.Toad.Trl;
using Quest.Toad.Util;
using Connection = Quest.Toad.Db.Connection;

namespace Torritix.Toad.Implementation
{
    public class ToadConnection : IToadConnection
    {
        Node mediatorNode;
        private object lockObj = new object();
        /// <summary>
        /// True only when OpenIfNotOpen opened the connection itself rather than reusing one from
        /// Global.Connections; Close checks it to decide whether to close the connection.
        /// </summary>
        private bool openedForPlugin;
        private Connection connection;

        public ToadConnection(Node mediatorNode)
        {
            this.mediatorNode = mediatorNode;
        }

        public ToadConnection(Node mediatorNode, Connection connection)
        {
            this.mediatorNode = mediatorNode;
            this.connection = connection;
        }

        private void OpenIfNotOpen()
        {
            lock (lockObj)
            {
                // A held reference to a connection that has since closed is treated like having no
                // connection, and is replaced.
                if (connection == null || !connection.Open)
                {
                    // Reset first so that a reused shared connection is never marked as opened
                    // here.
                    openedForPlugin = false;
                    foreach (Quest.Toad.Db.Connection con in Global.Connections)
                    {
                        if (con.ConnectOptions.IsEqual(mediatorNode.ConnectOptions, true))
                        {
                            if (con.Open)
                            {
                                connection = con;
                                return;
                            }
                        }
                    }
                    // Notification is turned off only while opening and is restored in the finally
                    // block even if GetConnection throws; openedForPlugin stays false when it
                    // throws.
                    bool notify = mediatorNode.ConnectOptions.Notification;
                    try
                    {
                        mediatorNode.ConnectOptions.Notification = false;
                        connection = ConnectionFacade.GetConnection(mediatorNode.ConnectOptions, true, null);
                    }
                    finally
                    {
                        mediatorNode.ConnectOptions.Notification = notify;                    
                    }
                    openedForPlugin = true;
                }
            }
        }

        public string Description
        {
            get { return mediatorNode.ConnectOptions.DescriptionLong; }
        }

        public string Name
        {
            get { return mediatorNode.ConnectOptions.Name; }
        }

        public Image Image
        {
            get { return Global.ImageList.Images[Quest.Toad.Db.Provider.Instance(mediatorNode.ConnectOptions.ProviderType).ImageIndex]; }
        }

        public Image CategoryImage
        {
            get
            {
                Image categoryImage = null;
                if (mediatorNode.ConnectOptions != null && mediatorNode.ConnectOptions.Category != null)
                {
                    categoryImage = mediatorNode.ConnectOptions.Category.CreateImage();
                }
                return categoryImage;
            }
        }

        public string Identifier
        {
            get { return mediatorNode.ConnectOptions.Identifier; }
        }

        public static string ConnectionIdentifier(IConnection connection)
        {
            // Throws InvalidCastException unless the argument is the concrete Connection type.
            return ((Connection) connection).ConnectOptions.Identifier;
        } 

        public string[] ParentGroups
        {
            get
            {
                List<string> parentGroupsList = new List<string>();
                Node parentNode = mediatorNode.Parent;
                // Walks up to the hierarchy root, excluding the root itself, and inserts each name
                // at the front so the result runs outermost first. For example, Root > A > B >
                // this node yields [A, B], and a node directly under the root yields an empty
                // array.
                while (parentNode != null
                    && parentNode != ConnectionHierarchy.Instance.Root)
                {
                    parentGroupsList.Insert(0, parentNode.Name);
                    parentNode = parentNode.Parent;
                }
                return parentGroupsList.ToArray();
            }
        }

        public string ConnectionType
        {
            get 
            {
                OpenIfNotOpen();
                return connection.Type; 
            }
        }

        public System.Version DatabaseVersion
        {
            get 
            {
                OpenIfNotOpen();
                DatabaseVersion version = connection.Version;
                return new System.Version(
                    version.Major > 0 ? version.Major : 1,
                    version.Minor > 0 ? version.Minor : 0,
                    version.Build > 0 ? version.Build : 0,
                    version.Revision > 0 ? version.Revision : 0
                    );
            }
        }

        public ConnectionState State
        {
            get 
            {
                lock (lockObj)
                {
                    // A held reference whose Open flag is false reports Connecting, and no
                    // reference at all reports Closed. This getter never opens a connection.
                    if (connection != null && !connection.Open)
                    {
                        return ConnectionState.Connecting;
                    }
                    if (connection != null)
                    {
                        return ConnectionState.Open;
                    }
                    return ConnectionState.Closed;
                }
            }
        }

        public string DefaultSchema
        {
            get 
            {
                OpenIfNotOpen();
                return Connection.DefaultSchema;
            }
        }


        public IDbConnection GetTemporaryConnection()
        {
            OpenIfNotOpen();
            // GetTemporaryConnection and GetConnection both open on demand and differ only in the
            // argument passed to Db.
            return connection.Db();
        }

        public IDbConnection GetConnection()
        {
            OpenIfNotOpen();
            return connection.Db(Quest.Toad.Db.ConnectionType.Bell);
        }

        public IDataParameter CreateParameter(IDbCommand command, string name)
        {
            IDataParameter parameter = command.CreateParameter();
            // Uses the current connection without opening it, so a member that opens the
            // connection must have been called first.
            parameter.ParameterName = connection.ParameterName(name);
            return parameter;
        }

        public void ReleaseConnection(IDbConnection connection)
        {
            // Rolls back before releasing, so any uncommitted work on that handle is discarded.
            this.connection.RollbackConnection(connection);
            this.connection.Release(connection);
        }

        public void Close()
        {
            lock (lockObj)
            {
                // A shared connection found in Global.Connections is left open. The reference is
                // dropped either way, so the next access looks up or opens a connection again.
                if (openedForPlugin)
                {
                    connection.Close();
                }

                connection = null;
                openedForPlugin = false;
            }
        }

        public string[] GetSchemaList(bool systemObjects)
        {
            List<string> list = new List<string>();

            OpenIfNotOpen();

            foreach (ITrl trl in connection.SchemaTrl.GetTrls())
            {
                // With systemObjects false, entries flagged as system objects are skipped.
                if (systemObjects || !trl.SystemObject())
                {
                    list.Add(trl.Name);
                }
            }
            return list.ToArray();
        }

        public string SchemaLabel
        {
            get 
            {
                // TryEnter keeps the getter from waiting while another thread holds the lock, for
                // example during OpenIfNotOpen. When the lock is busy or no connection is held,
                // the label comes from parsing the connect options instead.
                if (System.Threading.Monitor.TryEnter(lockObj))
                {
                    try
                    {
                        if (this.connection != null)
                        {
                            return connection.Scheme.SchemaLabel;
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(lockObj);
                    }
                }

                try
                {
                    // Derives the label from the scheme of the connect string built from the
                    // node's options. An ArgumentException from parsing falls through to the
                    // localized default.
                    string connectTrl = Provider.ConnectionTrl(mediatorNode.ConnectOptions);
                    ITrlScheme trlScheme = TrlScheme.SchemeHandler(TrlParser.GetScheme(connectTrl));
                    return trlScheme.SchemaLabel;
                }
                catch (ArgumentException)
                {
                }

                //Default:
                return Global.GetString(typeof(ToadConnection), "Database");
             }
        }

        public IConnection Connection
        {
            get
            {
                OpenIfNotOpen();
                return connection;
            }
        }

        public string CurrrentSchema(IDbConnection connection)
        {
            return this.connection.CurrentSchema(connection);
        }

        public void ChangeSchema(IDbConnection connection, string schema)
        {
            this.connection.ChangeSchema(connection, schema);
        }

        public void SetAutoCommit(IDbConnection connection, bool autoCommit)
        {
            this.connection.SetConnectionAutoCommit(connection, autoCommit);
        }

        public void CommitConnection(IDbConnection connection)
        {
            this.connection.CommitConnection(connection);
        }

        public void RollbackConnection(IDbConnection connection)
        {
            this.connection.RollbackConnection(connection);
        }

        public int Execute(IDbConnection connection, string sql, params IDataParameter[] parameters)
        {
            return this.connection.Execute(connection, sql, parameters);
        }

        public IDataReader Query(IDbConnection connection, string sql, params IDataParameter[] parameters)
        {
            return this.connection.Query(connection, sql, parameters);
        }

        public Quest.FastData.IFastDataAdapter Adapter(IDbConnection connection, string sql, params IDataParameter[] parameters)
        {
            return this.connection.Adapter(connection, sql, parameters);
        }
    }
}
