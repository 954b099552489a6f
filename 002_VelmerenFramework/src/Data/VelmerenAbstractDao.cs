/*
 * Gives derived data-access classes a command bound to the connection manager that
 * VelmerenContext.CreateDao supplies. The command is created on first use, then reused with its
 * parameters cleared on each later call until Dispose releases it.
 */
using System;
using Velmeren.DataAccess;
using Velmeren.Framework.Exception;

namespace Velmeren.Framework.Data
{
    /// <summary>
    /// Base for data-access objects; gets its connection manager from VelmerenContext.CreateDao and
    /// owns one lazily created command.
    /// </summary>
    public abstract class VelmerenAbstractDao : IDisposable
    {
        private VelmerenDbConnectionManager connectionManager;
        private VelmerenDbCommand command;

        protected VelmerenAbstractDao()
        {
        }

        /// <summary>
        /// Write-only and set once: after a manager is held, later values are ignored, so a DAO
        /// cannot be moved onto another context's connection.
        /// </summary>
        internal VelmerenDbConnectionManager ConnectionManager 
        { 
            set
            {
                if (null == this.connectionManager) {
                    this.connectionManager = value;
                }
            }
        }

        protected string Database
        {
            get { return connectionManager.Database; }
        }

        protected string ServerVersion
        {
            get { return connectionManager.ServerVersion; }
        }

        protected string UserID
        {
            get { return connectionManager.UserID; }
        }

        protected string DataSource
        {
            get { return connectionManager.DataSource; }
        }

        protected IVelmerenDbCommand GetCommand()
        {
            if (command == null) {
                // A DAO created with new rather than through VelmerenContext has no manager, so
                // its first GetCommand throws here.
                if (null == connectionManager) { throw new VelmerenFrameworkException("InvalidOperationForFramework"); }
                this.command = connectionManager.CreateCommand();
            }

            // The same command object is handed out every time, so parameters left from the
            // previous use are cleared before it is returned.
            command.ClearParameter();
            return command;
        }

        /// <summary>
        /// Releases only the command; setting it to null lets a later GetCommand create a new one
        /// from the same manager.
        /// </summary>
        public void Dispose()
        {
            if (null != command) { 
                command.Dispose();
                command = null;
            }
        }
    }
}
