using System;
using System.Collections.Generic;
using Velmeren.DataAccess;
using Velmeren.Framework;
using Velmeren.Framework.Context;
using Velmeren.Framework.Data;
using Velmeren.Framework.Service;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Tests
{
    /// <summary>
    /// The services and the DAO that the framework tests invoke, as a library's caller writes them.
    /// </summary>
    public class TestUser : IVelmerenUserInfo
    {
        public string UserId { get { return "u1"; } }

        public string UserName { get { return "User One"; } }

        public string Password { get { return string.Empty; } }

        public bool IsLogin { get { return true; } }
    }

    public class ItemDao : VelmerenAbstractDao
    {
        public int Insert(int id)
        {
            IVelmerenDbCommand command = this.GetCommand();
            command.SetParameter("id", id);
            return command.ExecuteNonQueryText("INSERT INTO f_item VALUES (@id)");
        }

        public IVelmerenDbCommand Command()
        {
            return this.GetCommand();
        }

        public string Facts()
        {
            return string.Join("|", this.Database, this.ServerVersion, this.UserID, this.DataSource);
        }
    }

    /// <summary>
    /// Writes the "id" of its input, and answers with its request and its input.
    /// </summary>
    public class RecordService : VelmerenAbstractService
    {
        public override void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            if (request.Container.ContainsKey("id")) {
                context.CreateDao<ItemDao>().Insert(request.Container.GetInt("id"));
            }

            responce.Container["request"] = string.Join("|", request.Facade, request.Name, request.UserId, request.UserName);
            // The input is copied after "request" is set, so an input key named "request"
            // overwrites the summary.
            foreach (KeyValuePair<string, object> item in request.Container) {
                responce.Container[item.Key] = item.Value;
            }
        }
    }

    public class ItemRequest
    {
        public int Id { get; set; }
    }

    public class ItemResponce
    {
        public string Request { get; set; }
    }

    public class TypedService : VelmerenAbstractService<ItemRequest, ItemResponce>
    {
        public override void MainAction(VelmerenContext context, VelmerenServiceRequest<ItemRequest> request, VelmerenServiceResponce<ItemResponce> responce)
        {
            context.CreateDao<ItemDao>().Insert(request.Container.Id);
            responce.Container.Request = string.Join("|", request.Facade, request.Name, request.UserId, request.Container.Id);
        }
    }

    /// <summary>
    /// Writes a row, then fails; records what its error and end actions saw.
    /// </summary>
    public class FailingService : VelmerenAbstractService
    {
        /// <summary>
        /// Static, so the value outlives the call and is shared by every instance and test; reset
        /// it before each invocation you check.
        /// </summary>
        public static System.Exception ErrorSeen;

        public static bool PostActionRan;

        public override void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            // The row is written before either throw, so a test can check what becomes of writes
            // made before a failure.
            context.CreateDao<ItemDao>().Insert(99);
            if (request.Container.GetBoolean("unreadable")) {
                throw new UnreadableException();
            }

            throw new InvalidOperationException("failed on purpose");
        }

        protected override void PostErrorAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce, System.Exception ex)
        {
            ErrorSeen = ex;
        }

        protected override void PostAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            PostActionRan = true;
        }
    }

    /// <summary>
    /// A failure whose message cannot be read, so logging it fails in turn.
    /// </summary>
    public class UnreadableException : System.Exception
    {
        /// <summary>
        /// Any read of Message throws NotSupportedException; FailingService throws this only when
        /// its "unreadable" input is true.
        /// </summary>
        public override string Message { get { throw new NotSupportedException(); } }
    }

    public class NoDefaultConstructorService : RecordService
    {
        /// <summary>
        /// The only constructor takes an int, so nothing can create this type without an argument.
        /// </summary>
        public NoDefaultConstructorService(int value)
        {
        }
    }

    /// <summary>
    /// Invokes the other services inside its own call, then the failing one when asked to.
    /// </summary>
    public class OuterService : VelmerenAbstractService
    {
        public override void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["id"] = 1;
            responce.Container["byName"] = context.InvokeService("Test", "Record", input)["request"];
            // The same container is reused with "id" set to 2, so the nested calls write ids 1, 2
            // and 3.
            input["id"] = 2;
            responce.Container["byType"] = context.InvokeService<RecordService>(input)["request"];
            responce.Container["typed"] = context.InvokeService<TypedService, ItemRequest, ItemResponce>(new ItemRequest { Id = 3 }).Request;

            if (request.Container.GetBoolean("fail")) {
                // Runs last, after three nested calls have written rows.
                context.InvokeService("Test", "Fail");
            }
        }
    }

    /// <summary>
    /// Uses two DAOs made by the context.
    /// </summary>
    public class DaoService : VelmerenAbstractService
    {
        public override void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            ItemDao dao = context.CreateDao<ItemDao>();
            ItemDao other = (ItemDao)context.CreateDao(typeof(ItemDao));
            IVelmerenDbCommand command = dao.Command();
            command.SetParameter("id", 5);

            // This second Command() call must come before the "cleared" check, which reports
            // whether fetching the command again dropped the "id" set above.
            responce.Container["reused"] = ReferenceEquals(command, dao.Command());
            responce.Container["cleared"] = command.GetParameterValue("id") == null;
            responce.Container["inserted"] = other.Insert(6);
            // Stores the command object itself, so a test can inspect it after the service
            // returns.
            responce.Container["command"] = command;
            responce.Container["daoFacts"] = dao.Facts();
            // Same four values, in the same order, as ItemDao.Facts, so the two strings can be
            // compared.
            responce.Container["contextFacts"] = string.Join("|", context.Database, context.ServerVersion, context.UserID, context.DataSource);
        }
    }
}
