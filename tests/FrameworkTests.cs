using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using log4net.Core;
using Velmeren.DataAccess;
using Velmeren.Framework.Service;
using Xunit;

namespace Velmeren.Tests
{
    /// <summary>
    /// The framework jobs F1 to F8, through VelmerenServiceController on the PostgreSQL that
    /// App.config names.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so f_item starts empty in each one.
        /// </summary>
        public FrameworkTests()
        {
            DataAccessTests.Run("DROP TABLE IF EXISTS f_item; CREATE TABLE f_item (id int)");
        }

        private static string Items()
        {
            // string_agg over no rows is NULL, so coalesce turns it into "".
            return (string)DataAccessTests.Run("SELECT coalesce(string_agg(id::text, ',' ORDER BY id), '') FROM f_item");
        }

        private static string Message(string key, params object[] args)
        {
            // Expected messages come from the framework's own resource, so the tests follow its
            // wording and the current UI culture.
            string text = new ResourceManager("Velmeren.Framework.Resources.MessageResource", typeof(VelmerenServiceController).Assembly).GetString(key);
            return string.Format(text, args);
        }

        [Fact]
        public void F1_InvokeByNameRunsTheConfiguredServiceAndCommits()
        {
            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["id"] = 7;
            VelmerenServiceContainer output = VelmerenServiceController.Invoke("Test", "Record", input);
            // The request is facade|name|user id|user name. With no user, the last two fields are
            // empty.
            Assert.Equal("Test|Record||", output["request"]);
            Assert.Equal(7, output["id"]);

            output = VelmerenServiceController.Invoke(new TestUser(), "Test", "Record");
            Assert.Equal("Test|Record|u1|User One", output["request"]);
            // Only 7 is present, so the call without input adds no row.
            Assert.Equal("7", Items());
        }

        [Fact]
        public void F2_InvokeByTypeTakesFacadeAndNameFromTheType()
        {
            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["id"] = 8;
            // Invoking by type uses the namespace as facade and the type name as name.
            Assert.Equal("Velmeren.Tests|RecordService||", VelmerenServiceController.Invoke<RecordService>(input)["request"]);
            Assert.Equal("Velmeren.Tests|RecordService|u1|User One", VelmerenServiceController.Invoke<RecordService>(new TestUser())["request"]);
            Assert.Equal("8", Items());
        }

        [Fact]
        public void F3_InvokeATypedService()
        {
            ItemResponce output = VelmerenServiceController.Invoke<TypedService, ItemRequest, ItemResponce>(new ItemRequest { Id = 9 });
            Assert.Equal("Velmeren.Tests|TypedService||9", output.Request);
            output = VelmerenServiceController.Invoke<TypedService, ItemRequest, ItemResponce>(new TestUser(), new ItemRequest { Id = 10 });
            Assert.Equal("Velmeren.Tests|TypedService|u1|10", output.Request);
            Assert.Equal("9,10", Items());
        }

        [Fact]
        public void F4_AFailureIsRolledBackLoggedAndRethrown()
        {
            // These static fields persist across tests, so they are reset first.
            TestSetup.CaptureLog(Level.Error);
            FailingService.ErrorSeen = null;
            FailingService.PostActionRan = false;

            InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() => VelmerenServiceController.Invoke("Test", "Fail"));
            Assert.Same(ex, FailingService.ErrorSeen);
            Assert.True(FailingService.PostActionRan);
            Assert.Same(ex, Assert.Single(TestSetup.Logged(Level.Error)).ExceptionObject);
            // The service's insert was rolled back. Its post action ran, and the same exception
            // was logged and rethrown.
            Assert.Empty(Items());

            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["unreadable"] = true;
            Assert.Throws<UnreadableException>(() => VelmerenServiceController.Invoke("Test", "Fail", input));
            Assert.Empty(Items());
        }

        [Fact]
        public void F4_AnUnknownServiceRaisesServiceNotFound()
        {
            // ThrowsAny leaves the exception type open; only the ServiceNotFound message with
            // facade and name is fixed.
            Exception ex = Assert.ThrowsAny<Exception>(() => VelmerenServiceController.Invoke("Test", "Missing"));
            Assert.Equal(Message("ServiceNotFound", "Test", "Missing"), ex.Message);
            Assert.Contains("Missing", ex.Message);

            // A service without a parameterless constructor is reported as not found, with
            // MissingMethodException as the inner cause.
            ex = Assert.ThrowsAny<Exception>(() => VelmerenServiceController.Invoke<NoDefaultConstructorService>());
            Assert.Equal(Message("ServiceNotFound", "Velmeren.Tests", "NoDefaultConstructorService"), ex.Message);
            Assert.IsType<MissingMethodException>(ex.InnerException);
        }

        [Fact]
        public void F5_NestedCallsShareTheCallersTransaction()
        {
            // Nested services run under the caller's user and transaction, so their rows 1, 2 and
            // 3 commit together.
            VelmerenServiceContainer output = VelmerenServiceController.Invoke<OuterService>(new TestUser());
            Assert.Equal("Test|Record|u1|User One", output["byName"]);
            Assert.Equal("Velmeren.Tests|RecordService|u1|User One", output["byType"]);
            Assert.Equal("Velmeren.Tests|TypedService|u1|3", output["typed"]);
            Assert.Equal("1,2,3", Items());

            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["fail"] = true;
            Exception ex = Assert.Throws<InvalidOperationException>(() => VelmerenServiceController.Invoke<OuterService>(input));
            Assert.Same(ex, FailingService.ErrorSeen);
            // The failing run adds nothing. The rows left are those of the earlier call in this
            // test.
            Assert.Equal("1,2,3", Items());
        }

        [Fact]
        public void F6_DaosShareTheCallsConnectionAndAreDisposedAfterIt()
        {
            VelmerenServiceContainer output = VelmerenServiceController.Invoke<DaoService>();
            Assert.True((bool)output["reused"]);
            Assert.True((bool)output["cleared"]);
            Assert.Equal(1, output["inserted"]);
            Assert.Equal("6", Items());

            string facts = (string)output["contextFacts"];
            Assert.Equal(facts, output["daoFacts"]);
            Assert.StartsWith("velmeren|", facts);
            // The start and end values match what D1 reads from the default entry.
            Assert.EndsWith("|velmeren|velmeren", facts);

            IVelmerenDbCommand command = (IVelmerenDbCommand)output["command"];
            // Once Invoke returns, the DAO's command has been disposed, and reading its text
            // throws.
            Assert.Throws<NullReferenceException>(() => command.CommandText);

            // Outside a service call, a DAO cannot obtain a command.
            Exception ex = Assert.ThrowsAny<Exception>(() => new ItemDao().Command());
            Assert.Equal(Message("InvalidOperationForFramework"), ex.Message);
        }

        [Fact]
        public void F7_ContainerGettersConvertOrGiveTheDefault()
        {
            DataTable table = new DataTable();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> map = new Dictionary<string, object>();
            DateTime date = new DateTime(2026, 12, 14);
            VelmerenServiceContainer container = new VelmerenServiceContainer();
            container["text"] = 12;
            container["number"] = "34";
            container["flag"] = "true";
            container["empty"] = "";
            container["null"] = DBNull.Value;
            container["date"] = date;
            container["table"] = table;
            container["rows"] = rows;
            container["map"] = map;
            container["ints"] = new List<int> { 1 };
            container["typedMap"] = new Dictionary<int, string>();
            container["typedRows"] = new List<Dictionary<int, string>>();

            Assert.Equal("12", container.GetString("text"));
            Assert.True(container.GetBoolean("flag"));
            Assert.Equal(34, container.GetInt("number"));
            Assert.Equal(34L, container.GetLongNullable("number"));
            Assert.Equal(34F, container.GetFloat("number"));
            Assert.Equal(34D, container.GetDoubleNullable("number"));
            Assert.Equal(34U, container.GetUInt("number"));
            Assert.Equal(34UL, container.GetULongNullable("number"));
            Assert.Equal(12M, container.GetDecimal("text"));
            Assert.Equal(date, container.GetDateTime("date"));
            Assert.Equal(date, container.GetDateTimeNullable("date"));
            Assert.Same(table, container.GetDataTable("table"));
            Assert.Same(rows, container.GetList("rows"));
            Assert.Same(rows, container.GetList<string, object>("rows"));
            Assert.Same(map, container.GetDictionary("map"));
            Assert.Single(container.GetList<int>("ints"));
            Assert.NotNull(container.GetDictionary<int, string>("typedMap"));
            Assert.NotNull(container.GetList<int, string>("typedRows"));
            // GetValue returns the stored object without conversion.
            Assert.Equal("34", container.GetValue("number"));

            // An absent key, "" and DBNull all give the type's default, or null.
            foreach (string key in new[] { "absent", "empty", "null" })
            {
                Assert.Null(container.GetString(key));
                Assert.False(container.GetBoolean(key));
                Assert.Equal(0, container.GetInt(key));
                Assert.Null(container.GetIntNullable(key));
                Assert.Equal(0L, container.GetLong(key));
                Assert.Null(container.GetFloatNullable(key));
                Assert.Equal(0D, container.GetDouble(key));
                Assert.Null(container.GetUIntNullable(key));
                Assert.Equal(0UL, container.GetULong(key));
                Assert.Null(container.GetDecimalNullable(key));
                Assert.Equal(default(DateTime), container.GetDateTime(key));
                Assert.Null(container.GetDateTimeNullable(key));
            }
            // The indexer returns null for an absent key rather than throwing.
            Assert.Null(container["absent"]);
            Assert.Null(container.GetDataTable("absent"));
            Assert.Null(container.GetList("absent"));
            Assert.Null(container.GetDictionary("absent"));
        }

        [Fact]
        public void F8_DebugLogShowsTheCallItsContainersAndTheElapsedTime()
        {
            DataTable table = new DataTable();
            table.Columns.Add("code");
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            // 101 rows exceed the log's cap of 100 per table or list: entry 100 appears and entry
            // 101 does not.
            for (int i = 1; i <= 101; i++)
            {
                table.Rows.Add("t" + i);
                rows.Add(new Dictionary<string, object> { { "row", "r" + i } });
            }
            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["table"] = table;
            input["rows"] = rows;
            input["map"] = new Dictionary<string, object> { { "inner", "entry" } };
            input["plain"] = "value";

            // Capture starts after setup, so only the Invoke call's debug output is checked.
            TestSetup.CaptureLog(Level.Debug);
            VelmerenServiceController.Invoke(new TestUser(), "Test", "Record", input);
            string log = TestSetup.LoggedText(Level.Debug);

            Assert.Contains("Service Start", log);
            Assert.Contains("Type：" + typeof(RecordService).AssemblyQualifiedName, log);
            Assert.Contains("Facade：Test", log);
            Assert.Contains("Name：Record", log);
            Assert.Contains("User Id：u1", log);
            Assert.Contains("User Name：User One", log);
            Assert.Contains("Service Input", log);
            Assert.Contains("Service Output", log);
            Assert.Contains("t100", log);
            Assert.DoesNotContain("t101", log);
            Assert.Contains("row = r100", log);
            Assert.DoesNotContain("r101", log);
            Assert.Contains("inner : entry", log);
            Assert.Contains("plain : value", log);
            Assert.Contains("request : Test|Record|u1|User One", log);
            Assert.Contains("Service Elapsed Time", log);
            Assert.Contains("msec)", log);
            Assert.Contains("Service End", log);
        }
    }
}
