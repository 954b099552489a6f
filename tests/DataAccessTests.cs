/*
 * Runs xunit facts against a live PostgreSQL database. Each fact that needs data first drops and
 * recreates its own prefixed table through Run, so the command under test starts from a known
 * state. Facts about logging call TestSetup.CaptureLog before acting and then read back only the
 * events of one level. TestSetup turns off parallel runs, so the shared memory appender and tables
 * are never touched by two facts at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using log4net.Core;
using Npgsql;
using Velmeren.DataAccess;
using Xunit;

namespace Velmeren.Tests
{
    /// <summary>
    /// The data-access jobs D1 to D9, on the PostgreSQL that App.config names.
    /// </summary>
    public class DataAccessTests
    {
        /// <summary>
        /// Runs statements on a connection of its own, outside the command under test.
        /// </summary>
        internal static object Run(string sql)
        {
            // The connection and command are disposed before Run returns, so only a plain value
            // such as the string_agg text checked in D5 is useful to callers; setup calls ignore
            // the result.
            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                using (VelmerenDbCommand command = connection.CreateCommand())
                {
                    return command.ExecuteScalar(sql);
                }
            }
        }

        [Fact]
        public void D1_ConnectionOpensTheDefaultOrTheNamedEntry()
        {
            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                // The user id is readable before Open, while the state is still Closed.
                Assert.Equal("velmeren", connection.UserID);
                Assert.Equal(ConnectionState.Closed, connection.State);
                connection.Open();
                Assert.True(connection.IsOpen);
                Assert.Equal("velmeren", connection.Database);
                Assert.Equal("velmeren", connection.DataSource);
                Assert.True(connection.Pooling);
                Assert.NotEmpty(connection.ServerVersion);
                connection.Close();
                Assert.False(connection.IsOpen);
            }

            // The named entry points at a different database with pooling off.
            VelmerenDbConnection named = new VelmerenDbConnection("OtherDB");
            named.Open();
            Assert.Equal("postgres", named.Database);
            Assert.False(named.Pooling);
            // Dispose alone leaves the connection Closed, with no explicit Close.
            named.Dispose();
            Assert.Equal(ConnectionState.Closed, named.State);

            using (VelmerenDbConnectionManager manager = new VelmerenDbConnectionManager())
            {
                Assert.Equal("velmeren", manager.Database);
            }
            using (VelmerenDbConnectionManager manager = new VelmerenDbConnectionManager("OtherDB"))
            {
                Assert.Equal("postgres", manager.Database);
                // The named entry keeps the same user while changing the database.
                Assert.Equal("velmeren", manager.UserID);
            }
        }

        [Fact]
        public void D1_WrongPasswordIsRethrownAndLoggedWithThePasswordMasked()
        {
            // Level.All lets the Fatal event through and drops earlier entries.
            TestSetup.CaptureLog(Level.All);
            using (VelmerenDbConnection connection = new VelmerenDbConnection("WrongPasswordDB"))
            {
                // Open rethrows the provider's own PostgresException; 28P01 is the PostgreSQL
                // state for a rejected password.
                PostgresException ex = Assert.Throws<PostgresException>(() => connection.Open());
                Assert.Equal("28P01", ex.SqlState);

                LoggingEvent fatal = Assert.Single(TestSetup.Logged(Level.Fatal));
                Assert.Same(ex, fatal.ExceptionObject);
                // The logged message carries the connection string with its password shown as five
                // asterisks and the real value absent.
                Assert.Contains("password=*****", fatal.RenderedMessage);
                Assert.DoesNotContain("wrong-secret", fatal.RenderedMessage);
            }
        }

        [Fact]
        public void D2_QueriesReturnRowsInEveryShape()
        {
            // The second row has a NULL note, which the list check below relies on.
            Run("DROP TABLE IF EXISTS d2_item; CREATE TABLE d2_item (id int PRIMARY KEY, name varchar(10) NOT NULL, price double precision, weight real, qty smallint, note text);"
                + " INSERT INTO d2_item VALUES (1, 'apple', 1.5, 0.25, 3, 'red'), (2, 'pear', 2.5, 0.5, 4, NULL)");

            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                VelmerenDbCommand command = connection.CreateCommand();

                DataSet ds = command.ExecuteDataSet("SELECT * FROM d2_item ORDER BY id");
                Assert.Equal(2, ds.Tables[0].Rows.Count);

                // SetCommandText stores the text, and the calls without text that follow run it.
                command.SetCommandText("SELECT * FROM d2_item WHERE id = 2");
                DataTable dt = command.ExecuteDataTable();
                Assert.Empty(dt.PrimaryKey);
                // The table has no schema constraints, which is why the over-long name and the row
                // with a duplicate id and nulls below are both accepted in memory.
                Assert.All(dt.Columns.Cast<DataColumn>(), c => Assert.True(c.AllowDBNull && !c.ReadOnly && c.MaxLength == -1));
                // Double precision and real come back as decimal and smallint as Int32, so the
                // values are compared as 2.5m and 4.
                Assert.Equal(typeof(decimal), dt.Columns["price"].DataType);
                Assert.Equal(typeof(decimal), dt.Columns["weight"].DataType);
                Assert.Equal(typeof(Int32), dt.Columns["qty"].DataType);
                Assert.Equal(2.5m, dt.Rows[0]["price"]);
                Assert.Equal(4, dt.Rows[0]["qty"]);
                dt.Rows[0]["name"] = "a name longer than ten";
                dt.Rows.Add(2, null, null, null, null, null);

                // No text is passed, so the stored id = 2 query runs and gives pear.
                using (DbDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("pear", reader["name"]);
                }
                // SingleRow yields only the first row, so the second Read is false even though two
                // rows match.
                using (DbDataReader reader = command.ExecuteReader("SELECT name FROM d2_item ORDER BY id", CommandBehavior.SingleRow))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("apple", reader["name"]);
                    Assert.False(reader.Read());
                }

                List<Dictionary<string, object>> list = command.ExecuteList("SELECT id, note FROM d2_item ORDER BY id");
                Assert.Equal("red", list[0]["note"]);
                // SQL NULL stays DBNull.Value in the dictionary, not null.
                Assert.Equal(DBNull.Value, list[1]["note"]);
                // Text passed to ExecuteList becomes the command's text: rerunning it gives 2
                // rows, where the id = 2 query would give 1.
                Assert.Equal(2, command.ExecuteList().Count);

                // count(*) is bigint, so the scalar is a boxed long.
                Assert.Equal(2L, command.ExecuteScalar("SELECT count(*) FROM d2_item"));
                Assert.Equal(2L, command.ExecuteScalar());
            }
        }

        [Fact]
        public void D3_WritesAndProceduresTakeEveryKindOfParameter()
        {
            Run("DROP TABLE IF EXISTS d3_item; CREATE TABLE d3_item (id int, name varchar(20));"
                + " CREATE OR REPLACE PROCEDURE d3_add(p_id int, p_name varchar) LANGUAGE sql AS $$ INSERT INTO d3_item VALUES (p_id, p_name) $$;"
                + " CREATE OR REPLACE PROCEDURE d3_count(OUT p_total bigint) LANGUAGE plpgsql AS $$ BEGIN SELECT count(*) INTO p_total FROM d3_item; END $$");

            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                VelmerenDbCommand command = connection.CreateCommand();
                const string insert = "INSERT INTO d3_item VALUES (@id, @name)";

                // The dictionary form binds both parameters in one call.
                command.SetParameter(new Dictionary<string, object> { { "id", 1 }, { "name", "one" } });
                Assert.Equal(1, command.ExecuteNonQueryText(insert));

                // Parameters are cleared between statements so only the next statement's values
                // are bound.
                command.ClearParameter();
                command.SetParameter("id", 2);
                command.SetParameter("name", "two", DbType.String);
                Assert.Equal(1, command.ExecuteNonQuery(insert, CommandType.Text));

                command.ClearParameter();
                command.SetParameter("id", 3, DbType.Int32, 4);
                // A DBNull value with type, size and the flag set inserts a NULL name.
                command.SetParameter("name", DBNull.Value, DbType.String, 20, true);
                command.SetCommandText(insert);
                Assert.Equal(1, command.ExecuteNonQuery());

                command.ClearParameter();
                command.SetParameter("p_id", 4);
                command.SetParameter("p_name", "four");
                // The procedure is called by name with the bound parameters as its IN arguments.
                command.ExecuteNonQueryStoredProcedure("d3_add");

                command.ClearParameter();
                IDataParameter total = command.SetOutParameter("p_total", DbType.Int64);
                command.ExecuteNonQueryStoredProcedure("d3_count");
                // The count is 4: three direct inserts plus the one from d3_add.
                Assert.Equal(4L, command.GetParameterValue("p_total"));
                // The returned parameter object and GetParameterValue hold the same value.
                Assert.Same(total.Value, command.GetParameterValue("p_total"));
                // An unknown name gives null rather than throwing.
                Assert.Null(command.GetParameterValue("unknown"));

                command.ClearParameter();
                // For a text query, the out parameters are filled by name from the result's
                // columns: names is 3 and nulls is 1, because row 3 has a NULL name.
                command.SetOutParameter("names", DbType.Int64, 8);
                command.SetOutParameter("nulls");
                command.ExecuteNonQuery("SELECT count(name) AS names, count(*) - count(name) AS nulls FROM d3_item", CommandType.Text);
                Assert.Equal(3L, command.GetParameterValue("names"));
                Assert.Equal(1L, command.GetParameterValue("nulls"));

                command.ClearParameter();
                // After ClearParameter the name is unknown again, so the value is null.
                Assert.Null(command.GetParameterValue("names"));
            }
        }

        [Fact]
        public void D4_CountAndCappedReadsKeepTheOriginalText()
        {
            // With @min bound to 2, three of the four rows match.
            Run("DROP TABLE IF EXISTS d4_item; CREATE TABLE d4_item (id int); INSERT INTO d4_item VALUES (1), (2), (3), (4)");
            const string sql = "SELECT id FROM d4_item WHERE id >= @min";

            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                VelmerenDbCommand command = connection.CreateCommand();
                command.SetParameter("min", 2);

                // The count runs without replacing the command text, which still holds the query
                // itself.
                Assert.Equal(3, command.ExecuteCountQuery(sql));
                Assert.Equal(sql, command.CommandText);
                Assert.Equal(3, command.ExecuteCountQuery());

                // Each capped read succeeds when the row count is within the cap (3 rows, cap 3).
                // When the count exceeds the cap (3 > 2), it returns false and sets its out value
                // to null.
                Assert.True(command.TryExecuteDataSet(3, out DataSet ds));
                Assert.Equal(3, ds.Tables[0].Rows.Count);
                Assert.False(command.TryExecuteDataSet(sql, 2, out ds));
                Assert.Null(ds);

                Assert.True(command.TryExecuteDataTable(sql, 3, out DataTable dt));
                Assert.Equal(3, dt.Rows.Count);
                Assert.False(command.TryExecuteDataTable(2, out dt));
                Assert.Null(dt);

                Assert.True(command.TryExecuteList(sql, 3, out List<Dictionary<string, object>> list));
                Assert.Equal(3, list.Count);
                Assert.False(command.TryExecuteList(2, out list));
                Assert.Null(list);

                // The reader is handed back open, and the caller disposes it; its first row is id
                // 2 because of @min.
                Assert.True(command.TryExecuteReader(3, out DbDataReader reader));
                using (reader)
                {
                    Assert.True(reader.Read());
                    Assert.Equal(2, reader.GetInt32(0));
                }
                Assert.False(command.TryExecuteReader(sql, 2, out reader));
                Assert.Null(reader);
                Assert.True(command.TryExecuteReader(CommandBehavior.SingleRow, 3, out reader));
                reader.Dispose();
                Assert.False(command.TryExecuteReader(sql, CommandBehavior.Default, 2, out reader));
                Assert.Null(reader);

                // None of the capped calls changed the stored text.
                Assert.Equal(sql, command.CommandText);
            }
        }

        [Fact]
        public void D5_TransactionsCommitOnlyAfterComplete()
        {
            // Of the five inserts below, only 1 and 3 are made inside a scope or manager that
            // calls Complete, so only they remain at the end.
            Run("DROP TABLE IF EXISTS d5_item; CREATE TABLE d5_item (id int)");

            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                VelmerenDbCommand command = connection.CreateCommand();
                using (VelmerenDbTransactionScope scope = connection.CreateTransactionScope())
                {
                    // The command joins the scope only once its Transaction is set; disposing the
                    // second scope without Complete discards row 2.
                    command.Transaction = scope.Transaction;
                    command.ExecuteNonQueryText("INSERT INTO d5_item VALUES (1)");
                    scope.Complete();
                }
                using (VelmerenDbTransactionScope scope = connection.CreateTransactionScope(IsolationLevel.Serializable))
                {
                    command.Transaction = scope.Transaction;
                    command.ExecuteNonQueryText("INSERT INTO d5_item VALUES (2)");
                }
            }

            // With auto-transaction on, Complete commits row 3, while row 4 is discarded on
            // dispose.
            using (VelmerenDbConnectionManager manager = new VelmerenDbConnectionManager(true))
            {
                Assert.True(manager.IsAutoTransaction);
                manager.CreateCommand().ExecuteNonQueryText("INSERT INTO d5_item VALUES (3)");
                manager.Complete();
            }
            using (VelmerenDbConnectionManager manager = new VelmerenDbConnectionManager(true))
            {
                manager.CreateCommand().ExecuteNonQueryText("INSERT INTO d5_item VALUES (4)");
            }

            using (VelmerenDbConnectionManager manager = new VelmerenDbConnectionManager())
            {
                using (VelmerenDbTransactionScope scope = manager.CreateTransactionScope())
                {
                    // CreateCommand(scope) assigns the scope's transaction itself, which is what
                    // the next assertion checks.
                    VelmerenDbCommand command = manager.CreateCommand(scope);
                    Assert.Same(scope.Transaction, command.Transaction);
                    command.ExecuteNonQueryText("INSERT INTO d5_item VALUES (5)");
                }
            }

            Assert.Equal("1,3", Run("SELECT string_agg(id::text, ',' ORDER BY id) FROM d5_item"));
        }

        [Fact]
        public void D6_CommandTimeoutComesFromTheSectionOrTheConnection()
        {
            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                // The LongRunning id takes its timeout of 120 from the section; without an id, the
                // value 7 applies.
                Assert.Equal(120, connection.CreateCommand("LongRunning").CommandTimeout);
                Assert.Equal(7, connection.CreateCommand().CommandTimeout);
            }
        }

        [Fact]
        public void D7_EachExecutionIsLoggedAndAFailureIsRethrownUnchanged()
        {
            // The Info level hides Debug output, so exactly one Info event is expected per
            // execution.
            TestSetup.CaptureLog(Level.Info);
            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                VelmerenDbCommand command = connection.CreateCommand();
                command.SetParameter("wait", 0.2);
                command.ExecuteScalar("SELECT pg_sleep(@wait)");

                string info = Assert.Single(TestSetup.Logged(Level.Info)).RenderedMessage;
                Assert.Contains("SELECT pg_sleep(@wait)", info);
                // Parameters are listed from 1 with their name, value and CLR type, after a
                // full-width colon that the expected text has to repeat.
                Assert.Contains("1：wait = 0.2 (System.Double)", info);
                // The elapsed milliseconds are parsed with the current culture, since the
                // separator may be a comma; pg_sleep(0.2) lasts at least 200.
                Match elapsed = Regex.Match(info, @"\(([\d.,]+) msec\)");
                Assert.True(double.Parse(elapsed.Groups[1].Value, CultureInfo.CurrentCulture) >= 200);

                // The missing table raises 42P01, which is rethrown as the same object, and the
                // Fatal event holds both it and the SQL.
                PostgresException ex = Assert.Throws<PostgresException>(() => command.ExecuteNonQueryText("DELETE FROM d7_missing"));
                Assert.Equal("42P01", ex.SqlState);
                LoggingEvent fatal = Assert.Single(TestSetup.Logged(Level.Fatal));
                Assert.Same(ex, fatal.ExceptionObject);
                Assert.Contains("DELETE FROM d7_missing", fatal.RenderedMessage);
            }
        }

        [Fact]
        public async Task D8_CancelStopsACommandRunningOnAnotherThread()
        {
            using (VelmerenDbConnection connection = new VelmerenDbConnection())
            {
                connection.Open();
                // With the LongRunning timeout of 120 seconds rather than 7, only Cancel can stop
                // the 30-second sleep within the 10-second bound.
                VelmerenDbCommand command = connection.CreateCommand("LongRunning");
                Stopwatch stopwatch = Stopwatch.StartNew();
                Task cancel = Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    command.Cancel();
                });

                // The cancelled command surfaces as OperationCanceledException whose inner
                // PostgresException has state 57014.
                OperationCanceledException ex = Assert.Throws<OperationCanceledException>(() => command.ExecuteScalar("SELECT pg_sleep(30)"));
                Assert.Equal("57014", ((PostgresException)ex.InnerException).SqlState);
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(10));
                // Awaiting the cancel task lets it finish before the connection is disposed.
                await cancel;
            }
        }

        [Fact]
        public void D9_SqlBuilderAddsTextOnlyForPresentValues()
        {
            Dictionary<string, object> parameter = new Dictionary<string, object> { { "name", "x" }, { "empty", "" }, { "none", null } };
            // Append with a value adds its text only when that value is not empty under the
            // IsEmpty rule: 0 is kept, while DBNull and "" are dropped. The dictionary form also
            // drops a missing key. With false, text is added even for the null or "" values under
            // none and empty.
            VelmerenSqlBiluder sql = new VelmerenSqlBiluder()
                .Append("SELECT *").AppendLine()
                .AppendLine("FROM T")
                .Append("WHERE 1 = 1")
                .Append(" AND A = @A", 0).Append(" AND B = @B", DBNull.Value).Append(" AND C = @C", "")
                .Append(" AND name = @name", parameter, "name").Append(" AND X", parameter, "empty").Append(" AND Y", parameter, "missing")
                .Append(" AND none IS NULL", parameter, "none", false)
                .AppendLine()
                .AppendLine("ORDER BY 1", 1).AppendLine("LIMIT", null)
                .AppendLine("OFFSET 0", parameter, "name").AppendLine("NOPE", parameter, "empty").AppendLine("FOR SHARE", parameter, "empty", false);

            string nl = Environment.NewLine;
            string expected = "SELECT *" + nl + "FROM T" + nl + "WHERE 1 = 1 AND A = @A AND name = @name AND none IS NULL" + nl
                + "ORDER BY 1" + nl + "OFFSET 0" + nl + "FOR SHARE" + nl;
            Assert.Equal(expected, sql.ToString());
            Assert.Equal(expected.Length, sql.Length);
            // "SELECT *" is 8 characters long, so index 8 plus the newline length is the first
            // character of the second line.
            Assert.Equal('F', sql[8 + nl.Length]);

            // Clear returns the builder, so the chain starts afresh. Insert follows the same value
            // rules as Append: the "" and null inserts are skipped, and each insert at 0 goes in
            // front of the last one.
            sql.Clear().Append("SELECT a FROM T")
                .Insert(7, "DISTINCT ").Insert(0, "/* x */ ", 1).Insert(0, "NO", "")
                .Insert(0, "-- ", parameter, "name").Insert(0, "NO", parameter, "none").Insert(0, "-", parameter, "none", false);
            Assert.Equal("--- /* x */ SELECT DISTINCT a FROM T", sql.ToString());
            sql.Remove(0, 12);
            // The indexer setter replaces a single character in place.
            sql[0] = 's';
            Assert.Equal("sELECT DISTINCT a FROM T", sql.ToString());
            // ToString(7, 8) reads the 8 characters from index 7.
            Assert.Equal("DISTINCT", sql.ToString(7, 8));
        }
    }
}
