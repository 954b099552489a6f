/*
 * Entry points that run a service as a complete unit. Each call creates its own connection manager
 * and context, runs the service in a new transaction scope, disposes the DAOs the service created,
 * then disposes the connection manager. Three families find the service by configured facade and
 * name, by a container-based service type, or by a typed service with its own request and response
 * types. A missing user is replaced by an anonymous one with empty strings, and a failure captured
 * on the response is rethrown instead of the container being returned.
 */
using Velmeren.DataAccess;
using Velmeren.Framework.Context;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Framework.Service
{
    public static class VelmerenServiceController
    {
        /// <summary>
        /// Identity used when no user is given: empty id, name and password, and not logged in, so
        /// the request carries empty user fields.
        /// </summary>
        private class EmptyUserInfo : IVelmerenUserInfo
        {
            public string UserId
            {
                get { return string.Empty; }
            }

            public string UserName
            {
                get { return string.Empty; }
            }

            public string Password
            {
                get { return string.Empty; }
            }

            public bool IsLogin
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Anonymous overload: it forwards a null user, which InvokeService replaces with
        /// EmptyUserInfo.
        /// </summary>
        public static VelmerenServiceContainer Invoke(string facade, string name, VelmerenServiceContainer container = null)
        {
            return Invoke(null, facade, name, container);
        }

        public static VelmerenServiceContainer Invoke(IVelmerenUserInfo userInfo, string facade, string name, VelmerenServiceContainer container = null)
        {
            VelmerenServiceResponce responce = InvokeService(userInfo, facade, name, container);

            // A null exception means Execute succeeded; otherwise the exception captured during
            // the service is thrown here, after the connection manager has already been disposed.
            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        private static VelmerenServiceResponce InvokeService(IVelmerenUserInfo userInfo, string facade, string name, VelmerenServiceContainer container = null)
        {
            if (null == userInfo) {
                userInfo = new EmptyUserInfo();
            }

            // The using disposes the connection manager when the block returns, after the DAOs
            // below have been closed.
            using (VelmerenDbConnectionManager connectionManager = new VelmerenDbConnectionManager()) {
                VelmerenContext context = new VelmerenContext(userInfo, connectionManager);
                VelmerenServiceRequest request = new VelmerenServiceRequest(facade, name, userInfo.UserId, userInfo.UserName, container);
                
                // Execute runs with its default isEnlistTransaction of false, so this top-level
                // call gets its own transaction scope. Creation failures such as ServiceNotFound
                // are thrown here directly rather than captured on the response.
                VelmerenServiceResponce responce = context.CreateService(facade, name).Execute(context, request);
                // Runs after Execute, so the DAOs release their commands before the connection
                // manager they came from is disposed.
                context.CloseDataAccessObjects();

                return responce;
            }
        }

        /// <summary>
        /// The type-based overloads skip configuration: facade and name come from T's namespace and
        /// class name.
        /// </summary>
        public static VelmerenServiceContainer Invoke<T>(VelmerenServiceContainer container = null) where T : VelmerenAbstractService
        {
            return Invoke<T>(null, container);
        }

        public static VelmerenServiceContainer Invoke<T>(IVelmerenUserInfo userInfo, VelmerenServiceContainer container = null) where T : VelmerenAbstractService
        {
            VelmerenServiceResponce responce = InvokeService<T>(userInfo, container);

            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        private static VelmerenServiceResponce InvokeService<T>(IVelmerenUserInfo userInfo, VelmerenServiceContainer container = null) 
            where T : VelmerenAbstractService
        {
            if (null == userInfo) {
                userInfo = new EmptyUserInfo();
            }

            using (VelmerenDbConnectionManager connectionManager = new VelmerenDbConnectionManager()) {
                VelmerenContext context = new VelmerenContext(userInfo, connectionManager);
                // The request records the same namespace and name that CreateService<T> gives the
                // service.
                VelmerenServiceRequest request = new VelmerenServiceRequest(typeof(T).Namespace, typeof(T).Name, userInfo.UserId, userInfo.UserName, container);

                VelmerenServiceResponce responce = context.CreateService<T>().Execute(context, request);
                context.CloseDataAccessObjects();

                return responce;
            }
        }

        /// <summary>
        /// For services with their own request and response types: the typed response container is
        /// returned, and a null request becomes a new TRequest.
        /// </summary>
        public static TResponce Invoke<TService, TRequest, TResponce>(TRequest container = null)
            where TService : VelmerenAbstractService<TRequest, TResponce>
            where TRequest : class
            where TResponce : class
        {
            return Invoke<TService, TRequest, TResponce>(null, container);
        }

        public static TResponce Invoke<TService, TRequest, TResponce>(IVelmerenUserInfo userInfo, TRequest container = null) 
            where TService : VelmerenAbstractService<TRequest, TResponce>
            where TRequest : class
            where TResponce : class
        {
            VelmerenServiceResponce<TResponce> responce = InvokeService<TService, TRequest, TResponce>(userInfo, container);

            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        private static VelmerenServiceResponce<TResponce> InvokeService<TService, TRequest, TResponce>(IVelmerenUserInfo userInfo, TRequest container = null)
            where TService : VelmerenAbstractService<TRequest, TResponce>
            where TRequest : class
            where TResponce : class
        {
            if (null == userInfo) {
                userInfo = new EmptyUserInfo();
            }

            using (VelmerenDbConnectionManager connectionManager = new VelmerenDbConnectionManager()) {
                VelmerenContext context = new VelmerenContext(userInfo, connectionManager);
                VelmerenServiceRequest<TRequest> request = new VelmerenServiceRequest<TRequest>(typeof(TService).Namespace, typeof(TService).Name, userInfo.UserId, userInfo.UserName, container);

                // Same order as the other families: run in a fresh scope, close the DAOs, then
                // dispose the connection manager.
                VelmerenServiceResponce<TResponce> responce = context.CreateService<TService, TRequest, TResponce>().Execute(context, request);
                context.CloseDataAccessObjects();

                return responce;
            }
        }
    }
}
