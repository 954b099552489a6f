using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Diagnostics;
using System.Reflection;

using log4net;

namespace Velmeren.DataAccess
{
  /// <summary>
  /// データベース共通コマンドクラス
  /// </summary>
  public sealed class VelmerenDbCommand : IVelmerenDbCommand, IDisposable
  {
    /// <summary>
    /// The logger is keyed to this class, so log4net configuration for this type controls both the
    /// timing log and the failure log.
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// ストップウォッチ
    /// </summary>
    private Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// SQLコマンド
    /// </summary>
    private DbCommand command;

    /// <summary>
    /// 接続キー
    /// </summary>
    private string connectionStringsKey = VelmerenDbProviderFactory.DefaultConnectionStringsKey;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="connection"></param>
    public VelmerenDbCommand(VelmerenDbConnection connection)
    {
      // The command comes from the factory chosen by the connection's key, so its provider always
      // matches the connection it is attached to.
      command = VelmerenDbProviderFactory.CreateCommand(connection.ConnectionStringsKey);
      command.Connection = connection.Connection;

      // The key is kept because each DataSet or DataTable call creates a fresh adapter from it; it
      // must name the same provider as the command.
      connectionStringsKey = connection.ConnectionStringsKey;

      // Provider tuning runs last, after the command exists and is bound, because it inspects the
      // command's concrete type.
      initializeProvider(connection);
    }

    /// <summary>
    /// 接続キーを取得
    /// </summary>
    public string ConnectionStringsKey
    {
      get
      {
        return connectionStringsKey;
      }
    }

    /// <summary>
    /// （SQL）を取得設定
    /// </summary>
    public string CommandText
    {
      get
      {
        return command.CommandText;
      }
      set
      {
        command.CommandText = value;
      }
    }

    /// <summary>
    /// コマンドのタイプを取得設定
    /// </summary>
    public CommandType CommandType
    {
      get
      {
        return command.CommandType;
      }
      set
      {
        command.CommandType = value;
      }
    }

    /// <summary>
    /// トランザクションを取得設定
    /// </summary>
    public IDbTransaction Transaction
    {
      get
      {
        return command.Transaction;
      }
      set
      {
        command.Transaction = (DbTransaction)value;
      }
    }

    /// <summary>
    /// タイムアウト秒を取得設定
    /// </summary>
    public Int32 CommandTimeout
    {
      get
      {
        return command.CommandTimeout;
      }
      set
      {
        command.CommandTimeout = value;
      }
    }

    /// <summary>
    /// データベースごとに準備
    /// </summary>
    /// <param name="connection"></param>
    private void initializeProvider(VelmerenDbConnection connection)
    {
      // The provider type is checked through its namespace and configured through dynamic, so
      // neither Oracle assembly is needed to compile these settings; a missing property would fail
      // only at run time.
      // Oracle 直接参照
      if (VelmerenDbProviderUtility.IsOracleManaged(command))
      {
        dynamic dynaCommand = command;

        // ステートメントをキャッシュに追加
        dynaCommand.AddToStatementCache = true;

        // 名前によるパラメータのバインド用属性
        dynaCommand.BindByName = true;

      }
      // Oracle 間接参照
      else if (VelmerenDbProviderUtility.IsOracleUnManaged(command))
      {
        dynamic dynaCommand = command;

        // ステートメントをキャッシュに追加
        dynaCommand.AddToStatementCache = true;

        // 名前によるパラメータのバインド用属性
        dynaCommand.BindByName = true;

      }

    }

    /// <summary>
    /// テキストコマンドを設定
    /// </summary>
    /// <param name="cmdText"></param>
    public void SetCommandText(string cmdText)
    {
      SetCommand(cmdText, CommandType.Text);
    }

    /// <summary>
    /// ストアドコマンドを設定
    /// </summary>
    /// <param name="cmdText"></param>
    public void SetCommandStoredProcedure(string cmdText)
    {
      SetCommand(cmdText, CommandType.StoredProcedure);
    }

    /// <summary>
    /// コマンドパラメータを設定
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="cmdType"></param>
    public void SetCommand(string cmdText, CommandType cmdType)
    {
      command.CommandText = cmdText;
      command.CommandType = cmdType;
    }

    /// <summary>
    /// コマンドパラメータを設定
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="cmdType"></param>
    private void setCommandNullSkip(string cmdText, CommandType cmdType)
    {
      // Null, empty or whitespace text leaves the current text and type untouched, which is how
      // the parameterless Execute overloads reuse text set earlier.
      if (!string.IsNullOrWhiteSpace(cmdText))
      {
        command.CommandText = cmdText;
        command.CommandType = cmdType;
      }
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="direction"></param>
    public void SetParameter(Dictionary<string, object> parameter, ParameterDirection direction = ParameterDirection.Input)
    {
      // Each entry becomes its own Input-by-default parameter; a null dictionary throws, and an
      // empty one adds nothing.
      foreach (var param in parameter)
      {
        SetParameter(param.Key, param.Value, direction);
      }
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="direction"></param>
    public void SetParameter(string name, object value, ParameterDirection direction = ParameterDirection.Input)
    {
      // Parameters accumulate across calls; nothing here removes earlier ones, so reusing the
      // command for another statement needs ClearParameter first.
      DbParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value;
      parameter.Direction = direction;

      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="type"></param>
    /// <param name="direction"></param>
    public void SetParameter(string name, object value, DbType type, ParameterDirection direction = ParameterDirection.Input)
    {
      DbParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value;
      parameter.DbType = type;
      parameter.Direction = direction;

      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="type"></param>
    /// <param name="size"></param>
    /// <param name="direction"></param>
    public void SetParameter(string name, object value, DbType type, Int32 size, ParameterDirection direction = ParameterDirection.Input)
    {
      DbParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value;
      parameter.DbType = type;
      parameter.Size = size;
      parameter.Direction = direction;

      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="type"></param>
    /// <param name="size"></param>
    /// <param name="isNullable"></param>
    /// <param name="direction"></param>
    public void SetParameter(string name, object value, DbType type, Int32 size, bool isNullable, ParameterDirection direction = ParameterDirection.Input)
    {
      DbParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value;
      parameter.DbType = type;
      parameter.Size = size;
      parameter.IsNullable = isNullable;
      parameter.Direction = direction;

      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IDataParameter SetOutParameter(string name)
    {
      DbParameter outParam = command.CreateParameter();
      outParam.ParameterName = name;
      outParam.Direction = ParameterDirection.Output;

      command.Parameters.Add(outParam);

      // The parameter is returned so the caller can read its Value after execution without looking
      // it up by name.
      return outParam;
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public IDataParameter SetOutParameter(string name, DbType type)
    {
      DbParameter outParam = command.CreateParameter();
      outParam.ParameterName = name;
      outParam.DbType = type;
      outParam.Direction = ParameterDirection.Output;

      command.Parameters.Add(outParam);

      return outParam;
    }

    /// <summary>
    /// パラメータを設定
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    public IDataParameter SetOutParameter(string name, DbType type, Int32 size)
    {
      DbParameter outParam = command.CreateParameter();
      outParam.ParameterName = name;
      outParam.DbType = type;
      outParam.Size = size;
      outParam.Direction = ParameterDirection.Output;

      command.Parameters.Add(outParam);

      return outParam;
    }

    /// <summary>
    /// パラメータの値を取得
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public object GetParameterValue(string name)
    {
      // An unknown name yields null rather than an exception, so null cannot tell a missing
      // parameter from one whose value is null.
      if (command.Parameters.Contains(name))
      {
        return command.Parameters[name].Value;
      }

      return null;
    }

    /// <summary>
    /// パラメータを初期化
    /// </summary>
    public void ClearParameter()
    {
      command.Parameters.Clear();
    }

    /// <summary>
    /// コマンドを実行（DataSetを取得）
    /// </summary>
    /// <returns>コマンド実行結果のDataSet</returns>
    public DataSet ExecuteDataSet()
    {
      return ExecuteDataSet(null);
    }

    /// <summary>
    /// コマンドを実行（DataSetを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>コマンド実行結果のDataSet</returns>
    public DataSet ExecuteDataSet(string cmdText)
    {
      // With no text given, the text set earlier is executed, and the type is left as it was.
      setCommandNullSkip(cmdText, CommandType.Text);

      DataSet ds = new DataSet();
      using DbDataAdapter adapter = VelmerenDbProviderFactory.CreateDataAdapter(connectionStringsKey);
      adapter.SelectCommand = command;

      try
      {
        // The schema is loaded before the data so InitializeDataTable can relax column rules and
        // widen types before Fill writes any rows.
        adapter.FillSchema(ds, SchemaType.Mapped);

        foreach (DataTable dt in ds.Tables)
        {
          InitializeDataTable(dt);
        }

        // Timing starts after schema loading, so the logged time covers only the data fetch.
        StartStopwatch();

        adapter.Fill(ds);

        InfoLog();

        return ds;
      }
      catch (Exception ex)
      {
        // The failure is logged with the command text and parameters, then rethrown unchanged to
        // the caller.
        FatalLog(ex);
        throw;
      }
    }

    /// <summary>
    /// コマンドを実行（DataTableを取得）
    /// </summary>
    /// <returns>コマンド実行結果のDataTable</returns>
    public DataTable ExecuteDataTable()
    {
      return ExecuteDataTable(null);
    }

    /// <summary>
    /// コマンドを実行（DataTableを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>コマンド実行結果のDataTable</returns>
    public DataTable ExecuteDataTable(string cmdText)
    {
      setCommandNullSkip(cmdText, CommandType.Text);

      DataTable dt = new DataTable();
      using DbDataAdapter adapter = VelmerenDbProviderFactory.CreateDataAdapter(connectionStringsKey);
      adapter.SelectCommand = command;

      try
      {
        // The same schema-first order as ExecuteDataSet applies, for a single table.
        adapter.FillSchema(dt, SchemaType.Mapped);

        InitializeDataTable(dt);

        StartStopwatch();

        adapter.Fill(dt);

        InfoLog();

        return dt;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }

    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <returns>コマンド実行結果のDataReader</returns>
    public DbDataReader ExecuteReader()
    {
      return ExecuteReader(null);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>コマンド実行結果のDataReader</returns>
    public DbDataReader ExecuteReader(string cmdText)
    {
      return ExecuteReader(cmdText, CommandBehavior.Default);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="behavior"></param>
    /// <returns>コマンド実行結果のDataReader</returns>
    public DbDataReader ExecuteReader(CommandBehavior behavior)
    {
      return ExecuteReader(null, behavior);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="behavior"></param>
    /// <returns>コマンド実行結果のDataReader</returns>
    public DbDataReader ExecuteReader(string cmdText, CommandBehavior behavior)
    {
      setCommandNullSkip(cmdText, CommandType.Text);

      try
      {
        StartStopwatch();

        // The reader is returned open; the caller owns it and must dispose it, and the logged time
        // covers only opening it, not reading the rows.
        DbDataReader reader = command.ExecuteReader(behavior);

        InfoLog();

        return reader;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }
    }

    /// <summary>
    /// コマンドを実行（ListDictionaryを取得）
    /// </summary>
    /// <returns>コマンド実行結果のList<Dictionary<string, object>></returns>
    public List<Dictionary<string, object>> ExecuteList()
    {
      return ExecuteList(null);
    }

    /// <summary>
    /// コマンドを実行（ListDictionaryを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>コマンド実行結果のList<Dictionary<string, object>></returns>
    public List<Dictionary<string, object>> ExecuteList(string cmdText)
    {
      List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
      using (DbDataReader reader = ExecuteReader(cmdText, CommandBehavior.Default))
      {
        while (reader.Read())
        {
          Dictionary<string, object> data = new Dictionary<string, object>();
          // Column names become keys; Dictionary.Add throws if the result has two columns with the
          // same name, so duplicate names need aliases.
          for (Int32 i = 0; i < reader.FieldCount; i++)
          {
            // A database null is stored as DBNull.Value, not as C# null.
            data.Add(reader.GetName(i), reader[i]);
          }
          dataList.Add(data);
        }
      }
      return dataList;
    }

    /// <summary>
    /// コマンドを実行（影響を受けた行数を取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>影響を受けた行数</returns>
    /// <remarks>
    /// Insert、Delete、Update、Create Table など
    /// </remarks>
    public Int32 ExecuteNonQueryText(string cmdText)
    {
      return ExecuteNonQuery(cmdText, CommandType.Text);
    }

    /// <summary>
    /// コマンドを実行（影響を受けた行数を取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <returns>影響を受けた行数</returns>
    public Int32 ExecuteNonQueryStoredProcedure(string cmdText)
    {
      return ExecuteNonQuery(cmdText, CommandType.StoredProcedure);
    }

    /// <summary>
    /// コマンドを実行（影響を受けた行数を取得）
    /// </summary>
    /// <returns>影響を受けた行数</returns>
    public Int32 ExecuteNonQuery()
    {
      try
      {
        StartStopwatch();

        // This overload runs whatever text and type are already set.
        Int32 ret = command.ExecuteNonQuery();

        InfoLog();

        return ret;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }
    }

    /// <summary>
    /// コマンドを実行（影響を受けた行数を取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="cmdType"></param>
    /// <returns>影響を受けた行数</returns>
    public Int32 ExecuteNonQuery(string cmdText, CommandType cmdType)
    {
      // Unlike the Text and StoredProcedure wrappers, an empty cmdText here keeps the existing
      // text and type, not the passed type.
      setCommandNullSkip(cmdText, cmdType);

      try
      {
        StartStopwatch();

        Int32 ret = command.ExecuteNonQuery();

        InfoLog();

        return ret;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }
    }

    /// <summary>
    /// コマンドを実行（SELECT 先頭行先頭列を取得）
    /// </summary>
    /// <returns>SELECT 先頭行先頭列</returns>
    public object ExecuteScalar()
    {
      return ExecuteScalar(null);
    }

    /// <summary>
    /// コマンドを実行（SELECT 先頭行先頭列を取得）
    /// </summary>
    /// <returns>SELECT 先頭行先頭列</returns>
    public object ExecuteScalar(string cmdText)
    {
      setCommandNullSkip(cmdText, CommandType.Text);

      try
      {
        StartStopwatch();

        object ret = command.ExecuteScalar();

        InfoLog();

        return ret;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }
    }

    /// <summary>
    /// コマンドを実行（対象件数を取得）
    /// </summary>
    /// <returns></returns>
    public Int32 ExecuteCountQuery()
    {
      return ExecuteCountQuery(null);
    }

    /// <summary>
    /// コマンドを実行（対象件数を取得）
    /// </summary>
    /// <returns></returns>
    public Int32 ExecuteCountQuery(string cmdText)
    {
      setCommandNullSkip(cmdText, CommandType.Text);

      // The original text is saved because ExecuteScalar below replaces the command text with the
      // wrapped COUNT query.
      string sql = command.CommandText;

      try
      {
        StartStopwatch();

        // The statement becomes a derived table, for example "SELECT * FROM T" turns into " SELECT
        // COUNT(*) FROM ( SELECT * FROM T ) COUNT_QUERY ". This needs a single SELECT that is
        // allowed as a subquery; the derived table is given an alias, which most databases
        // require. The same parameters are bound to it.
        Int32 ret = Convert.ToInt32(ExecuteScalar(" SELECT COUNT(*) FROM ( " + sql + " ) COUNT_QUERY "));

        InfoLog();

        return ret;
      }
      catch (Exception ex)
      {
        FatalLog(ex);
        throw;
      }
      finally
      {
        // The text is restored after the count is logged, whether it succeeded or failed.
        command.CommandText = sql;
      }
    }

    /// <summary>
    /// コマンドを実行（DataSetを取得）
    /// </summary>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteDataSet(Int32 maxRecords, out DataSet data)
    {
      return TryExecuteDataSet(null, maxRecords, out data);
    }

    /// <summary>
    /// コマンドを実行（DataSetを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteDataSet(string cmdText, Int32 maxRecords, out DataSet data)
    {
      data = null;

      // The count and the load are separate round trips, so rows added in between can push the
      // loaded set past maxRecords. When the count exceeds the limit, the method returns false and
      // data stays null.
      if (ExecuteCountQuery(cmdText) <= maxRecords)
      {
        // The parameterless overload runs the text restored by ExecuteCountQuery, with the same
        // parameters.
        data = ExecuteDataSet();

        return true;
      }

      return false;
    }

    /// <summary>
    /// コマンドを実行（DataTableを取得）
    /// </summary>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteDataTable(Int32 maxRecords, out DataTable data)
    {
      return TryExecuteDataTable(null, maxRecords, out data);
    }

    /// <summary>
    /// コマンドを実行（DataTableを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteDataTable(string cmdText, Int32 maxRecords, out DataTable data)
    {
      data = null;

      if (ExecuteCountQuery(cmdText) <= maxRecords)
      {
        data = ExecuteDataTable();

        return true;
      }

      return false;
    }

    /// <summary>
    /// コマンドを実行（ListDictionaryを取得）
    /// </summary>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteList(Int32 maxRecords, out List<Dictionary<string, object>> data)
    {
      return TryExecuteList(null, maxRecords, out data);
    }

    /// <summary>
    /// コマンドを実行（ListDictionaryを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="maxRecords"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool TryExecuteList(string cmdText, Int32 maxRecords, out List<Dictionary<string, object>> data)
    {
      data = null;

      if (ExecuteCountQuery(cmdText) <= maxRecords)
      {
        data = ExecuteList();

        return true;
      }

      return false;
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="maxRecords"></param>
    /// <param name="reader"></param>
    /// <returns></returns>
    public bool TryExecuteReader(Int32 maxRecords, out DbDataReader reader)
    {
      return TryExecuteReader(null, maxRecords, out reader);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="maxRecords"></param>
    /// <param name="reader"></param>
    /// <returns></returns>
    public bool TryExecuteReader(string cmdText, Int32 maxRecords, out DbDataReader reader)
    {
      return TryExecuteReader(cmdText, CommandBehavior.Default, maxRecords, out reader);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="behavior"></param>
    /// <param name="maxRecords"></param>
    /// <param name="reader"></param>
    /// <returns></returns>
    public bool TryExecuteReader(CommandBehavior behavior, Int32 maxRecords, out DbDataReader reader)
    {
      return TryExecuteReader(null, behavior, maxRecords, out reader);
    }

    /// <summary>
    /// コマンドを実行（DataReaderを取得）
    /// </summary>
    /// <param name="cmdText"></param>
    /// <param name="behavior"></param>
    /// <param name="maxRecords"></param>
    /// <param name="reader"></param>
    /// <returns></returns>
    public bool TryExecuteReader(string cmdText, CommandBehavior behavior, Int32 maxRecords, out DbDataReader reader)
    {
      reader = null;

      if (ExecuteCountQuery(cmdText) <= maxRecords)
      {
        // On success the caller owns the returned open reader and must dispose it.
        reader = ExecuteReader(behavior);

        return true;
      }

      return false;
    }

    /// <summary>
    /// コマンドの実行を取り消し
    /// </summary>
    public void Cancel()
    {
      command.Cancel();
    }

    /// <summary>
    /// DataTableの列設定を初期化
    /// </summary>
    /// <param name="dt"></param>
    private void InitializeDataTable(DataTable dt)
    {
      foreach (DataColumn dc in dt.Columns)
      {
        // The schema's constraints are lifted so that rows can be edited or added in memory
        // without tripping database-derived rules.
        dc.AllowDBNull = true;
        dc.ReadOnly = false;
        // -1 means no length limit on string columns.
        dc.MaxLength = -1;

        // float and double become decimal, and short becomes Int32, so callers see fewer numeric
        // types; decimal has a smaller range than double, so very large double values fail when
        // loaded.
        if (dc.DataType == typeof(float) || dc.DataType == typeof(double))
        {
          dc.DataType = typeof(decimal);
        }
        else if (dc.DataType == typeof(short))
        {
          dc.DataType = typeof(Int32);
        }
      }

      // The key from FillSchema is removed, so duplicate key values do not throw and Fill appends
      // rows rather than merging them by key.
      dt.PrimaryKey = null;
    }

    /// <summary>
    /// ストップウォッチを開始
    /// </summary>
    private void StartStopwatch()
    {
      // The stopwatch restarts at the same level that InfoLog writes at, so the logged elapsed
      // time is always this execution's.
      if (logger.IsInfoEnabled)
      {
        stopwatch.Restart();
      }
    }

    /// <summary>
    /// Info log of the execution
    /// </summary>
    private void InfoLog()
    {
      // The stopwatch is stopped before formatting, so the elapsed time does not include the
      // logging itself.
      stopwatch.Stop();

      if (logger.IsInfoEnabled)
      {
        logger.Info(GetCommandString());
      }
    }

    /// <summary>
    /// エラーログ出力
    /// </summary>
    /// <param name="ex"></param>
    private void FatalLog(Exception ex)
    {
      stopwatch.Stop();

      if (logger.IsFatalEnabled)
      {
        logger.Fatal(GetCommandString(), ex);
      }
    }

    /// <summary>
    /// ログ出力フォーマット
    /// </summary>
    /// <returns></returns>
    private string GetCommandString()
    {
      StringBuilder commandString = new StringBuilder()
          .AppendLine(">>>>> Execute Command Start")
      .AppendFormat("Type：{0}", command.GetType().AssemblyQualifiedName).AppendLine()
      .AppendLine("---------- Elapsed Time ---------")
      .AppendFormat("{0} ({1} msec)", stopwatch.Elapsed, stopwatch.Elapsed.TotalMilliseconds).AppendLine()
      .AppendLine("---------- CommandText ----------")
      .AppendLine(command.CommandText)
      .AppendLine("---------- Parameters -----------");

      if (command.Parameters != null)
      {
        Int32 i = 1;
        foreach (DbParameter parameter in command.Parameters)
        {
          // Unnamed parameters, such as positional ones, are logged without "=".
          if (string.IsNullOrWhiteSpace(parameter.ParameterName))
          {
            commandString.AppendFormat("{0}：{1} ({2})", i, parameter.ParameterName, parameter.Value);
          }
          else
          {
            if (parameter.Value != null)
            {
              // The .NET type is logged next to the value so a wrong parameter type is visible in
              // the log.
              commandString.AppendFormat("{0}：{1} = {2} ({3})", i, parameter.ParameterName, parameter.Value, parameter.Value.GetType());
            }
            else
            {
              commandString.AppendFormat("{0}：{1} = {2} (null)", i, parameter.ParameterName, parameter.Value);
            }
          }

          commandString.AppendLine();

          i++;
        }
      }

      commandString.Append("--------------------------------- <<<<< Execute Command End");

      return commandString.ToString();
    }

    /// <summary>
    /// オブジェクトの解放処理
    /// </summary>
    public void Dispose()
    {
      // The field is set to null afterwards, so a second Dispose does nothing, but any other
      // member used after Dispose throws NullReferenceException.
      if (command != null)
      {
        command.Dispose();
        command = null;
      }
    }

  }

}
