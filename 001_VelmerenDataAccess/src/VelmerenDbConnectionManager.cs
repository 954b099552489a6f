/*
 * Holds one VelmerenDbConnection, opened in the constructor and kept until disposal, and can start
 * one transaction scope up front. Each command from CreateCommand joins the scope passed in, or
 * else that automatic scope. Complete marks only the automatic scope complete. Dispose releases
 * the scope before closing and disposing the connection.
 */
using System;

namespace Velmeren.DataAccess {
    public sealed class VelmerenDbConnectionManager : IDisposable {
        private VelmerenDbConnection connection;
        private VelmerenDbTransactionScope autoTransactionScope;
        private bool isAutoTransaction;

        public VelmerenDbConnectionManager()
            : this(false) { 
        }

        public VelmerenDbConnectionManager(string connectionStringsKey)
            : this(connectionStringsKey, false) {
        }

        public VelmerenDbConnectionManager(bool isAutoTransaction)
            : this(null, isAutoTransaction) {
        }

        /// <summary>
        /// Opening happens here, so an open failure throws from the constructor; a null key is
        /// passed as is to VelmerenDbConnection.
        /// </summary>
        public VelmerenDbConnectionManager(string connectionStringsKey, bool isAutoTransaction) {
            this.connection = new VelmerenDbConnection(connectionStringsKey);
            this.connection.Open();
            this.isAutoTransaction = isAutoTransaction;
            if (this.isAutoTransaction) {
                // The scope is created only after Open, from the now open connection.
                this.autoTransactionScope = this.connection.CreateTransactionScope();
            }
        }

        public string Database {
            get {
                return this.connection.Database;
            }
        }

        public string ServerVersion {
            get {
                return this.connection.ServerVersion;
            }
        }

        public string UserID {
            get {
                return this.connection.UserID;
            }
        }

        public string DataSource {
            get {
                return this.connection.DataSource;
            }
        }

        public bool Pooling {
            get {
                return this.connection.Pooling;
            }
        }

        public bool IsAutoTransaction {
            get {
                return this.isAutoTransaction;
            }
        }

        public VelmerenDbTransactionScope CreateTransactionScope() {
            return this.connection.CreateTransactionScope();
        }

        public void Complete() {
            if (this.IsAutoTransaction && this.autoTransactionScope != null) {
                this.autoTransactionScope.Complete();
            }
        }

        /// <summary>
        /// An explicit scope wins over the automatic one; with neither, Transaction is left unset.
        /// The command text starts empty for the caller to fill.
        /// </summary>
        public VelmerenDbCommand CreateCommand(VelmerenDbTransactionScope transactionScope = null) {
            VelmerenDbCommand command = this.connection.CreateCommand("");
            if (transactionScope != null) {
                command.Transaction = transactionScope.Transaction;
            } else if(this.autoTransactionScope != null) {
                command.Transaction = this.autoTransactionScope.Transaction;
            }
            return command;
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an IDisposable
        /// reference or a using block.
        /// </summary>
        void IDisposable.Dispose() {            
            // The finally makes the connection close even if disposing the scope throws. Nulling
            // both fields makes a second Dispose do nothing.
            try {
                if (this.autoTransactionScope != null) {
                    this.autoTransactionScope.Dispose();
                    this.autoTransactionScope = null;
                }
            }
            finally {
                if (this.connection != null) {
                    this.connection.Close();
                    this.connection.Dispose();
                    this.connection = null;
                }
            }  
        }
    }
}
