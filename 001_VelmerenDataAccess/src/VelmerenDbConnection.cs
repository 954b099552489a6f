using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text;
using log4net;

namespace Velmeren.DataAccess
{
    /// <summary>
    /// DataBase Connection class of API
    /// </summary>
    public sealed class VelmerenDbConnection : IDisposable
    {
        #region Private member variable declaration

        /// <summary>
        /// Logger of log4net
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ADO.net provider
        /// </summary>
        private DbConnection connection;

        /// <summary>
        /// Key ConnectionStrings
        /// </summary>
        private string connectionStringsKey = VelmerenDbProviderFactory.DefaultConnectionStringsKey;

        /// <summary>
        /// If Open at least once ,it is true. else,it is false.
        /// </summary>
        private bool isOnceOpen = false;

        /// <summary>
        /// Database name
        /// </summary>
        private string database = string.Empty;

        /// <summary>
        /// Server version
        /// </summary>
        private string serverVersion = string.Empty;

        /// <summary>
        /// User id
        /// </summary>
        private string userID = string.Empty;

        /// <summary>
        /// Database address
        /// </summary>
        private string dataSource = string.Empty;

        /// <summary>
        /// Connection pooling 
        /// </summary>
        private bool pooling = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public VelmerenDbConnection()
        {
            // Creates a DB Connection object
            this.connection = VelmerenDbProviderFactory.CreateConnection();

            // Parse and set the ConnectionString
            this.SetConnectionInfo(this.connection.ConnectionString);
        }

        /// <summary>
        /// Constructor with a specified connection string key
        /// </summary>
        /// <param name="connectionStringKey"></param>
        public VelmerenDbConnection(string connectionStringKey)
        {
            // The key is stored before the connection is created because SetConnectionInfo reads
            // it through ConnectionStringsKey to pick the builder.
            this.connectionStringsKey = connectionStringKey;

            // Creates a DB Connection object
            this.connection = VelmerenDbProviderFactory.CreateConnection(connectionStringKey);

            // Parse and set the ConnectionString
            this.SetConnectionInfo(this.connection.ConnectionString);
        }

        #endregion

        #region Public property

        /// <summary>
        /// ConnectionString between App.config and Web.config
        /// </summary>
        public string ConnectionStringsKey
        {
            get
            {
                return this.connectionStringsKey;
            }
        }

        /// <summary>
        /// ConnectionString of DB
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // This returns the raw string with any password, so it should not be logged
                // directly; use MaskPassword for logs.
                return this.connection.ConnectionString;
            }
        }

        /// <summary>
        /// Prvides access to the underlying ADO.NET DBConnection object.
        /// </summary>
        internal DbConnection Connection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// Connection status
        /// </summary>
        public System.Data.ConnectionState State
        {
            get
            {
                // A disposed wrapper reports Closed instead of throwing.
                if (this.connection != null)
                    return this.connection.State;
                
                return System.Data.ConnectionState.Closed;
            }
        }

        /// <summary>
        /// DB connection open or closed
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.State == System.Data.ConnectionState.Open;
            }
        }

        /// <summary>
        /// Database name
        /// </summary>
        public string Database
        {
            get
            {
                // Empty until the first successful Open.
                return this.database;
            }
        }

        /// <summary>
        /// Server version
        /// </summary>
        public string ServerVersion
        {
            get
            {
                // Empty until the first successful Open.
                return this.serverVersion;
            }
        }

        /// <summary>
        /// User id
        /// </summary>
        public string UserID
        {
            get
            {
                // Set from the connection string at construction, so it is available before Open.
                return this.userID;
            }
        }

        /// <summary>
        /// Database address
        /// </summary>
        public string DataSource
        {
            get
            {
                return this.dataSource;
            }
        }

        /// <summary>
        /// Connection pooling
        /// </summary>
        public bool Pooling
        {
            get
            {
                return this.pooling;
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Set the information of connection
        /// </summary>
        /// <param name="connectionString">ConnectionString</param>
        private void SetConnectionInfo(string connectionString)
        {
            // Parse the ConnectionString and set the information of database connection
            DbConnectionStringBuilder csb = VelmerenDbProviderFactory.CreateConnectionStringBuilder(this.ConnectionStringsKey);
            csb.ConnectionString = connectionString;

            // The builder is read through dynamic because each provider exposes the user, server
            // and pooling keys under different property names; a property missing on the actual
            // builder type fails only at run time with a binder exception.
            dynamic obj = csb;

            // If no provider check matches, user ID and data source stay empty and pooling stays
            // false.
            if (VelmerenDbProviderUtility.IsOracleManaged(csb))
            {
                this.userID = obj.UserID;
                this.dataSource = obj.DataSource;
                this.pooling = obj.Pooling;
            }
            else if (VelmerenDbProviderUtility.IsOracleUnManaged(csb))
            {
                this.userID = obj.UserID;
                this.dataSource = obj.DataSource;
                this.pooling = obj.Pooling;
            }
            else if (VelmerenDbProviderUtility.IsMySQL(csb))
            {
                this.userID = obj.UserID;
                this.dataSource = obj.Server;
                this.pooling = obj.Pooling;
            }
            else if (VelmerenDbProviderUtility.IsSQLServer(csb))
            {
                this.userID = obj.UserID;
                this.dataSource = obj.DataSource;
                this.pooling = obj.Pooling;
            }
            else if (VelmerenDbProviderUtility.IsPostgreSQL(csb))
            {
                // PostgreSQL is read through the indexer rather than a property, and the data
                // source is taken from the database name, not from a host value.
                this.userID = obj["UserName"];
                this.dataSource = obj.Database;
                this.pooling = obj.Pooling;
            }
            else if (VelmerenDbProviderUtility.IsSQLite(csb))
            {
                // For SQLite the user ID is filled from the VFS name, since the builder offers no
                // user key.
                this.userID = obj.VfsName;
                this.dataSource = obj.DataSource;
                this.pooling = obj.Pooling;
            }
        }

        /// <summary>
        /// Hide the password of a connection string for logging
        /// </summary>
        /// <param name="connectionString">ConnectionString</param>
        /// <returns>ConnectionString without password</returns>
        private static string MaskPassword(string connectionString)
        {
            // A plain DbConnectionStringBuilder is used so that any provider's string can be
            // parsed without the provider's own key validation.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            try
            {
                builder.ConnectionString = connectionString;
            }
            catch (ArgumentException)
            {
                // A string the generic builder cannot parse is logged as empty rather than raw, so
                // an unparsable string with a password is never written out.
                return string.Empty;
            }

            // Both common spellings of the password key are masked; the builder matches keys
            // without regard to case, so "PASSWORD" is masked too.
            foreach (string key in new[] { "Password", "Pwd" })
            {
                if (builder.ContainsKey(key))
                {
                    builder[key] = "*****";
                }
            }

            // The rebuilt string can differ from the input in key case, order and quoting, so it
            // is only suited for logging.
            return builder.ConnectionString;
        }

        #endregion

        #region Overrides Methods

        /// <summary>
        /// Open the DB Connection
        /// </summary>
        public void Open()
        {
            try
            {
                // The exception from the provider is logged and rethrown unchanged, so callers
                // still see the original error and stack.
                this.connection.Open();

                // Get the information of connection at once
                if (!this.isOnceOpen)
                {
                    // The flag is set before the values are read, so if reading them throws, later
                    // Open calls will not retry and the properties keep whatever was set before
                    // the failure.
                    this.isOnceOpen = true;

                    // Set the value of properties
                    this.database = connection.Database;
                    this.serverVersion = connection.ServerVersion;

                    dynamic obj = this.connection;

                    // For both Oracle providers the service name replaces the database name read
                    // above; the other providers keep the value from DbConnection.Database.
                    if (VelmerenDbProviderUtility.IsOracleManaged(this.connection))
                    {
                        this.database = obj.ServiceName;
                    }
                    else if (VelmerenDbProviderUtility.IsOracleUnManaged(this.connection))
                    {
                        this.database = obj.ServiceName;
                    }
                    else if (VelmerenDbProviderUtility.IsMySQL(this.connection))
                    {
                        // MySQL don't use the previous value.
                    }
                    else if (VelmerenDbProviderUtility.IsSQLServer(this.connection))
                    {
                        // SQLServer don't use the previous value.
                    }
                    else if (VelmerenDbProviderUtility.IsPostgreSQL(this.connection))
                    {
                        // PostgreSQL don't use the previous value.
                    }
                    else if (VelmerenDbProviderUtility.IsSQLite(this.connection))
                    {
                        // SQLite don't use the previous value.
                    }

                    // Log the database connection information
                    this.DebugLogOpen();
                }
            }
            catch (Exception ex)
            {
                // Log and supplement of connection information when error occurred
                if (logger.IsFatalEnabled)
                {
                    // The connection string is logged only after MaskPassword, so the password
                    // never reaches the fatal log entry.
                    logger.Fatal(string.Format("ConnectionString：{0}", MaskPassword(this.connection.ConnectionString)), ex);
                }

                // Throw exception OnOpendatabase
                throw;
            }
        }

        /// <summary>
        /// Close DB Connection, and it makes the connection pool be started
        /// </summary>
        public void Close()
        {
            // After Dispose the connection field is null, so Close becomes a no-op instead of
            // throwing.
            if (this.connection != null)
            {
                // The debug close message is written only after the provider Close returns without
                // an exception.
                this.connection.Close();
                this.DebugLogClose();
            }
        }

        /// <summary>
        /// Begin transaction
        /// </summary>
        /// <returns></returns>
        public DbTransaction BeginTransaction()
        {
            // The connection must already be open; the provider throws otherwise.
            return this.connection.BeginTransaction();
        }

        /// <summary>
        /// Begin transaction with specified isolation level
        /// </summary>
        /// <param name="isolationLevel">isolationLevel</param>
        /// <returns></returns>
        public DbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return this.connection.BeginTransaction(isolationLevel);
        }

        /// <summary>
        /// Create new transaction scope
        /// </summary>
        /// <returns></returns>
        public VelmerenDbTransactionScope CreateTransactionScope()
        {
            // The scope is given this wrapper, so the connection must stay alive and not be
            // disposed while the scope is in use.
            return new VelmerenDbTransactionScope(this);
        }

        /// <summary>
        /// Create new transaction scope with specified isolation level
        /// </summary>
        /// <param name="isolationLevel">isolationLevel</param>
        /// <returns></returns>
        public VelmerenDbTransactionScope CreateTransactionScope(IsolationLevel isolationLevel)
        {
            return new VelmerenDbTransactionScope(this, isolationLevel);
        }

        /// <summary>
        /// Create command object according to connection.
        /// </summary>
        /// <param name="commandTimeOutId">command timeout ID</param>
        /// <returns>A instance of VelmerenDbCommand</returns>
        public VelmerenDbCommand CreateCommand(string commandTimeOutId = "")
        {
            VelmerenDbCommand cmd = new VelmerenDbCommand(this);
            // An empty or whitespace-only ID counts as no ID, and the default parameter value
            // takes this path.
            if (!string.IsNullOrWhiteSpace(commandTimeOutId))
            {
                // The "VelmerenDbCmdTimeout" section must be present in the config file; if it is
                // missing, GetSection returns null and the lookup below throws.
                VelmerenDbCmdTimeoutConfigurationSectionHandler handler = (VelmerenDbCmdTimeoutConfigurationSectionHandler)System.Configuration.ConfigurationManager.GetSection("VelmerenDbCmdTimeout");
                // The ID must name an entry in the section, because the element is used without a
                // null check.
                DbCmdTimeoutElement dbCmdTimeoutElement = handler.DbCmdTimeout[commandTimeOutId];
                cmd.CommandTimeout = dbCmdTimeoutElement.Value;
            }
            else
            {
                // Without an ID the command timeout falls back to the connection timeout, in
                // seconds, so a connection timeout of 15 gives a 15 second command timeout.
                cmd.CommandTimeout = this.Connection.ConnectionTimeout;
            }
            
            return cmd;
        }

        /// <summary>
        /// Get the information of Schema.
        /// </summary>
        /// <returns></returns>
        public DataTable GetSchema()
        {
            return this.connection.GetSchema();
        }

        /// <summary>
        /// Debug log when open the connection
        /// </summary>
        private void DebugLogOpen()
        {
            // The check avoids building the log text, and touching provider members, when debug
            // logging is off.
            if (logger.IsDebugEnabled)
            {
                StringBuilder logs = new StringBuilder()
                    .AppendLine("DB Connection Open")
                    .AppendFormat("Type：{0}", this.connection.GetType().AssemblyQualifiedName).AppendLine()
                    .AppendFormat("ConnectionTimeout：{0}", this.connection.ConnectionTimeout).AppendLine()
                    .AppendFormat("Database：{0}", this.connection.Database).AppendLine()
                    .AppendFormat("DataSource：{0}", this.connection.DataSource).AppendLine()
                    .AppendFormat("ServerVersion：{0}", this.connection.ServerVersion).AppendLine();

                // Provider-specific members are read through dynamic, so each branch must match
                // the actual connection type or the debug log call will throw.
                dynamic obj = this.connection;

                if (VelmerenDbProviderUtility.IsOracleManaged(this.connection))
                {
                    logs.AppendFormat("DatabaseDomainName：{0}", obj.DatabaseDomainName).AppendLine();
                    logs.AppendFormat("DatabaseName：{0}", obj.DatabaseName).AppendLine();
                    logs.AppendFormat("HostName：{0}", obj.HostName).AppendLine();
                    logs.AppendFormat("ServiceName：{0}", obj.ServiceName).AppendLine();
                    logs.AppendFormat("StatementCacheSize：{0}", obj.StatementCacheSize);
                }
                else if (VelmerenDbProviderUtility.IsOracleUnManaged(this.connection))
                {
                    logs.AppendFormat("DatabaseDomainName：{0}", obj.DatabaseDomainName).AppendLine();
                    logs.AppendFormat("DatabaseName：{0}", obj.DatabaseName).AppendLine();
                    logs.AppendFormat("HostName：{0}", obj.HostName).AppendLine();
                    logs.AppendFormat("ServiceName：{0}", obj.ServiceName).AppendLine();
                    logs.AppendFormat("StatementCacheSize：{0}", obj.StatementCacheSize);
                }
                else if (VelmerenDbProviderUtility.IsMySQL(this.connection))
                {
                    logs.AppendFormat("ServerThread：{0}", obj.ServerThread).AppendLine();
                }
                else if (VelmerenDbProviderUtility.IsSQLServer(this.connection))
                {
                    logs.AppendFormat("PacketSize：{0}", obj.PacketSize).AppendLine();
                    logs.AppendFormat("WorkstationId：{0}", obj.WorkstationId);
                }
                else if (VelmerenDbProviderUtility.IsPostgreSQL(this.connection))
                {
                    logs.AppendFormat("Host：{0}", obj.Host).AppendLine();
                    logs.AppendFormat("Port：{0}", obj.Port).AppendLine();
                    logs.AppendFormat("PostgreSqlVersion：{0}", obj.PostgreSqlVersion);
                }
                else if (VelmerenDbProviderUtility.IsSQLite(this.connection))
                {
                    logs.AppendFormat("FileName：{0}", obj.FileName).AppendLine();
                    logs.AppendFormat("SQLiteCompileOptions：{0}", obj.SQLiteCompileOptions).AppendLine();
                    logs.AppendFormat("SQLiteSourceId：{0}", obj.SQLiteSourceId).AppendLine();
                    logs.AppendFormat("SQLiteVersion：{0}", obj.SQLiteVersion);
                }

                logger.Debug(logs.ToString());
            }
        }

        /// <summary>
        /// Debug log when close the connection
        /// </summary>
        private void DebugLogClose()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("DB Connection Close");
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (this.connection != null)
            {
                // Close runs first so that an open connection goes back to the pool; the finally
                // makes sure Dispose and the null assignment happen even if Close throws.
                try
                {
                    this.connection.Close();
                }
                finally
                {
                    this.connection.Dispose();
                    // Clearing the field makes a second Dispose call do nothing and makes State
                    // report Closed.
                    this.connection = null;
                }
            }
        }

        #endregion
    }

}
