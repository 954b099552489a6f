/*
 * Begins a transaction on the given connection when constructed and ends it on Dispose: commit if
 * Complete was called, otherwise rollback. Call Complete as the last step inside a using block, so
 * an exception thrown before it leaves the work rolled back.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Velmeren.DataAccess
{
  /// <summary>
  /// トランザクションを実装するクラス
  /// </summary>
  public sealed class VelmerenDbTransactionScope : IDisposable
  {
    private DbTransaction transaction;

    private bool complete;

    public VelmerenDbTransactionScope(VelmerenDbConnection connection)
    {
      transaction = connection.BeginTransaction();

      complete = false;
    }
    
    public VelmerenDbTransactionScope(VelmerenDbConnection connection, IsolationLevel isolationLevel)
    {
      transaction = connection.BeginTransaction(isolationLevel);

      complete = false;
    }

    public DbTransaction Transaction
    {
      get
      {
        return transaction;
      }
    }

    public void Complete()
    {
      complete = true;
    }

    public void Dispose()
    {
      if (transaction != null)
      {
        try
        {
          if (complete)
          {
            transaction.Commit();
          }
          else
          {
            transaction.Rollback();
          }
        }
        finally
        {
          // Runs even when Commit or Rollback throws; clearing the field makes any later Dispose
          // call do nothing.
          transaction.Dispose();
          transaction = null;
        }
      }
    }
  }

}
