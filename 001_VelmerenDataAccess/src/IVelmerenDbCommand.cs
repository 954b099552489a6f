using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Velmeren.DataAccess
{
    /// <summary>
    /// Contract for a command that runs text or stored procedures against the data source; callers
    /// own the instance and must dispose it.
    /// </summary>
    public interface IVelmerenDbCommand : IDisposable
    {
        /// <summary>
        ///  Get and Set SQL statement or text to execute at the data source.
        /// </summary>
        string CommandText { get; set; }

        /// <summary>
        ///  Indicates or specifies how the <see cref="P:System.Data.OleDb.OleDbCommand.CommandText" /> property is interpreted.
        /// </summary>
        CommandType CommandType { get; set; }

        /// <summary>
        ///  Gets and sets the wait time before terminating the attempt to execute a command and generating an error. 
        /// </summary>
        int CommandTimeout { get; set; }


        /// <summary>
        ///  Method of object pointed to by the property to implement <see cref="T:System.Data.Common.DbCommand" />.
        /// </summary>
        /// <param name="cmdText"></param>
        void SetCommandText(string cmdText);
        /// <summary>
        ///  Method of object pointed to by the property to implement <see cref="T:System.Data.Common.DbCommand" />.
        /// </summary>
        /// <param name="cmdText"></param>
        void SetCommandStoredProcedure(string cmdText);
        /// <summary>
        /// Sets text and type together, so a previous type is not left paired with new text.
        /// </summary>
        void SetCommand(string cmdText, CommandType cmdType);

        /// <summary>
        /// Adds one parameter per dictionary entry, all with the same direction.
        /// </summary>
        void SetParameter(Dictionary<string, object> parameter, ParameterDirection direction = ParameterDirection.Input);
        void SetParameter(string name, object value, ParameterDirection direction = ParameterDirection.Input);
        void SetParameter(string name, object value, DbType type, ParameterDirection direction = ParameterDirection.Input);
        void SetParameter(string name, object value, DbType type, int size, ParameterDirection direction = ParameterDirection.Input);
        void SetParameter(string name, object value, DbType type, int size, bool isNullable, ParameterDirection direction = ParameterDirection.Input);
        /// <summary>
        /// Registers an output parameter and returns it, so its value can be read after execution
        /// or through GetParameterValue.
        /// </summary>
        IDataParameter SetOutParameter(string name);
        IDataParameter SetOutParameter(string name, DbType type);
        IDataParameter SetOutParameter(string name, DbType type, int size);
        object GetParameterValue(string name);
        /// <summary>
        /// Removes all parameters so the command can be reused with a new statement.
        /// </summary>
        void ClearParameter();

        DataSet ExecuteDataSet();
        DataSet ExecuteDataSet(string cmdText);

        DataTable ExecuteDataTable();
        DataTable ExecuteDataTable(string cmdText);

        DbDataReader ExecuteReader();
        DbDataReader ExecuteReader(string cmdText);
        DbDataReader ExecuteReader(CommandBehavior behavior);
        DbDataReader ExecuteReader(string cmdText, CommandBehavior behavior);

        List<Dictionary<string, object>> ExecuteList();
        List<Dictionary<string, object>> ExecuteList(string cmdText);

        int ExecuteNonQueryText(string cmdText);
        int ExecuteNonQueryStoredProcedure(string cmdText);
        int ExecuteNonQuery();
        int ExecuteNonQuery(string cmdText,CommandType cmdType);
        object ExecuteScalar();
        object ExecuteScalar(string cmdText);
        /// <summary>
        /// Returns the query result as an int, meant for count queries.
        /// </summary>
        int ExecuteCountQuery();
        int ExecuteCountQuery(string cmdText);

        /// <summary>
        /// Returns whether the result fit within maxRecords; the out value carries the result, so
        /// callers should check the return value before relying on it.
        /// </summary>
        bool TryExecuteDataSet(int maxRecords, out DataSet data);
        bool TryExecuteDataSet(string cmdText, int maxRecords, out DataSet data);

        bool TryExecuteDataTable(int maxRecords, out DataTable data);
        bool TryExecuteDataTable(string cmdText, int maxRecords, out DataTable data);

        bool TryExecuteList(int maxRecords, out List<Dictionary<string, object>> data);
        bool TryExecuteList(string cmdText, int maxRecords, out List<Dictionary<string, object>> data);


        /// <summary>
        /// Same record cap as the other Try methods, applied to a reader; the returned reader must
        /// be disposed by the caller.
        /// </summary>
        bool TryExecuteReader(int maxRecords, out DbDataReader reader);
        bool TryExecuteReader(string cmdText, int maxRecords, out DbDataReader reader);
        bool TryExecuteReader(CommandBehavior behavior, int maxRecords, out DbDataReader reader);
        bool TryExecuteReader(string cmdText, CommandBehavior behavior, int maxRecords, out DbDataReader reader);

        /// <summary>
        /// Requests cancellation of a command that is currently running.
        /// </summary>
        void Cancel();

    }
}
