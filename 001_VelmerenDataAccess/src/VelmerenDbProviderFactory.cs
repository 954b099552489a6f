/*
 * Looks up a connection-string entry in the application configuration by key, falling back to the
 * "DefaultDB" entry when the key is null, empty or whitespace, and builds provider objects from
 * that entry's provider name. Every Create method goes through GetFactory, so connections,
 * commands, builders and adapters made with one key all come from the same provider. The namespace
 * constants and the Is methods then tell which provider made an object by comparing the namespace
 * of its runtime type.
 */
using System.Configuration;
using System.Data.Common;

namespace Velmeren.DataAccess
{
  /// <summary>
  /// データプロバイダ生成クラス
  /// </summary>
  internal class VelmerenDbProviderFactory
  {
    /// <summary>
    /// デフォルトのデータベース接続キー
    /// </summary>
    internal static readonly string DefaultConnectionStringsKey = "DefaultDB";

    /// <summary>
    /// The parameterless overloads pass null, which the key check below resolves to the default
    /// entry.
    /// </summary>
    public static DbProviderFactory GetFactory()
    {
      return GetFactory(null);
    }

    public static DbProviderFactory GetFactory(string connectionStringsKey)
    {
      ConnectionStringSettings connectionStringSetting;

      // A key of "" or "   " is treated the same as null, so it also selects DefaultDB.
      if (string.IsNullOrWhiteSpace(connectionStringsKey))
      {
        connectionStringSetting = ConfigurationManager.ConnectionStrings[DefaultConnectionStringsKey];
      }
      else
      {
        connectionStringSetting = ConfigurationManager.ConnectionStrings[connectionStringsKey];
      }

      // If no entry has the key, the indexer returns null and reading ProviderName throws a
      // NullReferenceException rather than a configuration error.
      return DbProviderFactories.GetFactory(connectionStringSetting.ProviderName);
    }

    public static DbConnection CreateConnection()
    {
      return CreateConnection(null);
    }

    public static DbConnection CreateConnection(string connectionStringKey)
    {
      ConnectionStringSettings connectionStringSetting;

      // This repeats the fallback in GetFactory, so the connection string and the factory below
      // are read from the same entry.
      if (string.IsNullOrWhiteSpace(connectionStringKey))
      {
        connectionStringSetting = ConfigurationManager.ConnectionStrings[DefaultConnectionStringsKey];
      }
      else
      {
        connectionStringSetting = ConfigurationManager.ConnectionStrings[connectionStringKey];
      }

      DbConnection conn = GetFactory(connectionStringKey).CreateConnection();
      // The connection is returned with its string set but not opened; the caller opens it.
      conn.ConnectionString = connectionStringSetting.ConnectionString;

      return conn;
    }

    public static DbConnectionStringBuilder CreateConnectionStringBuilder()
    {
      return CreateConnectionStringBuilder(null);
    }

    public static DbConnectionStringBuilder CreateConnectionStringBuilder(string connectionStringKey)
    {
      return GetFactory(connectionStringKey).CreateConnectionStringBuilder();
    }

    public static DbCommand CreateCommand()
    {
      return CreateCommand(null);
    }

    public static DbCommand CreateCommand(string connectionStringKey)
    {
      return GetFactory(connectionStringKey).CreateCommand();
    }

    public static DbDataAdapter CreateDataAdapter()
    {
      return CreateDataAdapter(null);
    }

    public static DbDataAdapter CreateDataAdapter(string connectionStringKey)
    {
      return GetFactory(connectionStringKey).CreateDataAdapter();
    }
  }

  /// <summary>
  /// プロバーダー名前空間クラス
  /// </summary>
  internal class VelmerenDbProviderNamespace
  {
    /// <summary>
    /// Oracle Managed用プロバーダー名前空間
    /// </summary>
    public static readonly string OracleManaged = typeof(Oracle.ManagedDataAccess.Client.OracleClientFactory).Namespace;

    /// <summary>
    /// Oracle UnManaged用プロバーダー名前空間
    /// </summary>
    public static readonly string OracleUnManaged = "Oracle.DataAccess.Client";

    /// <summary>
    /// MySQL用プロバーダー名前空間
    /// </summary>
    public static readonly string MySQL = "MySql.Data.MySqlClient";

    /// <summary>
    /// SQLServer用プロバーダー名前空間
    /// </summary>
    public static readonly string SQLServer = "System.Data.SqlClient";

    /// <summary>
    /// PostgreSQL用プロバーダー名前空間
    /// </summary>
    public static readonly string PostgreSQL = "Npgsql";

    /// <summary>
    /// SQLite用プロバーダー名前空間
    /// </summary>
    public static readonly string SQLite = "System.Data.SQLite";
  }

  /// <summary>
  /// プロバーダーユーティリティクラス
  /// </summary>
  internal class VelmerenDbProviderUtility
  {
    /// <summary>
    /// 指定のオブジェクトがOracle Managedのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsOracleManaged(object providerObject)
    {
      // The namespace must match exactly and case-sensitively, so a type from a sub-namespace or a
      // wrapper type returns false, and so does a type with no namespace.
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.OracleManaged;
    }

    /// <summary>
    /// 指定のオブジェクトがOracle UnManagedのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsOracleUnManaged(object providerObject)
    {
      // This name is a literal, so the check needs no reference to that provider's assembly,
      // unlike OracleManaged, which is read through typeof.
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.OracleUnManaged;
    }

    /// <summary>
    /// 指定のオブジェクトがMySQLのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsMySQL(object providerObject)
    {
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.MySQL;
    }

    /// <summary>
    /// 指定のオブジェクトがSQLServerのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsSQLServer(object providerObject)
    {
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.SQLServer;
    }

    /// <summary>
    /// 指定のオブジェクトがPostgreSQLのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsPostgreSQL(object providerObject)
    {
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.PostgreSQL;
    }

    /// <summary>
    /// 指定のオブジェクトがSQLiteのものかどうかを取得
    /// </summary>
    /// <param name="providerObject"></param>
    /// <returns></returns>
    public static bool IsSQLite(object providerObject)
    {
      return providerObject.GetType().Namespace == VelmerenDbProviderNamespace.SQLite;
    }
  }

}
