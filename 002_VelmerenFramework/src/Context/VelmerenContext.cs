/*
 * Carries one call's user and database connection manager, and creates the DAOs and services that
 * use them. VelmerenServiceController builds one context per call. DAOs made through CreateDao get
 * the shared connection manager and are recorded so that CloseDataAccessObjects can dispose them
 * after the service finishes. A service is created either from the "serviceSettings" configuration
 * section by facade and name, or from a type whose namespace and class name become its facade and
 * name. InvokeService runs a nested service inside the current call and turns a captured
 * ServiceException back into a thrown exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using Velmeren.DataAccess;
using Velmeren.Framework.Data;
using Velmeren.Framework.Exception;
using Velmeren.Framework.Service;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Framework.Context
{
    public class VelmerenContext
    {
        private IVelmerenUserInfo userInfo;
        private VelmerenDbConnectionManager connectionManager;
        /// <summary>
        /// Every DAO from either CreateDao overload is added here and the list is never cleared, so
        /// CloseDataAccessObjects disposes every DAO made during the context's life.
        /// </summary>
        private Collection<VelmerenAbstractDao> createdDataAccessObjects;

        /// <summary>
        /// Internal, so contexts are built only inside this assembly, as VelmerenServiceController
        /// does for each call.
        /// </summary>
        internal VelmerenContext(IVelmerenUserInfo userInfo, VelmerenDbConnectionManager connectionManager)
        {
            this.userInfo = userInfo;
            this.connectionManager = connectionManager;
            createdDataAccessObjects = new Collection<VelmerenAbstractDao>();
        }

        internal IVelmerenUserInfo UserInfo
        {
            get { return userInfo; }
        }

        internal VelmerenDbConnectionManager ConnectionManager
        {
            get { return connectionManager; }
        }

        /// <summary>
        /// These four properties read straight through to the connection manager, so they describe
        /// the connection that every DAO from this context shares.
        /// </summary>
        public string Database
        {
            get { return connectionManager.Database; }
        }

        public string ServerVersion
        {
            get { return connectionManager.ServerVersion; }
        }

        public string UserID
        {
            get { return connectionManager.UserID; }
        }

        public string DataSource
        {
            get { return connectionManager.DataSource; }
        }

        /// <summary>
        /// The type must derive from VelmerenAbstractDao and have a public parameterless
        /// constructor; otherwise the cast or Activator throws.
        /// </summary>
        public VelmerenAbstractDao CreateDao(Type type)
        {
            VelmerenAbstractDao dao = (VelmerenAbstractDao)Activator.CreateInstance(type);
            // The DAO keeps only the first non-null manager it is given, so this binds a fresh DAO
            // to this context's connection.
            dao.ConnectionManager = connectionManager;
            createdDataAccessObjects.Add(dao);
            return dao;
        }

        /// <summary>
        /// Same as CreateDao(Type) but the type is checked at compile time; T still needs a public
        /// parameterless constructor, or Activator throws MissingMethodException.
        /// </summary>
        public T CreateDao<T>()
            where T : VelmerenAbstractDao
        {
            T dao = Activator.CreateInstance<T>();
            dao.ConnectionManager = connectionManager;
            createdDataAccessObjects.Add(dao);
            return dao;
        }

        /// <summary>
        /// Resolves a service from configuration using a key made of facade and name joined by a
        /// slash, e.g. facade "Sales" and name "Order" look up "Sales/Order".
        /// </summary>
        internal VelmerenAbstractService CreateService(string facade, string name)
        {
            ServiceElement serviceSetting = GetServiceElement(facade, name);

            // A null element, as when the section is absent, is reported as ServiceNotFound with
            // facade and name as its arguments.
            if (null == serviceSetting) {
                throw new VelmerenFrameworkException("ServiceNotFound", new object[] { facade, name });
            }

            // With throwOnError set to true, Type.GetType throws if the configured type name
            // cannot be loaded instead of passing null to Activator; facade and name are then
            // copied from the configuration entry, not from the type.
            VelmerenAbstractService service = (VelmerenAbstractService)Activator.CreateInstance(Type.GetType(serviceSetting.Type, true));
            service.Facade = serviceSetting.Facade;
            service.Name = serviceSetting.Name;

            return service;
        }

        /// <summary>
        /// Facade and name come from the type itself, its namespace and class name. Only a
        /// MissingMethodException, such as one from a missing public parameterless constructor, is
        /// wrapped as ServiceNotFound; other construction failures pass through unchanged.
        /// </summary>
        internal VelmerenAbstractService CreateService<T>() where T : VelmerenAbstractService
        {
            try {
                T service = Activator.CreateInstance<T>();
                service.Facade = service.GetType().Namespace;
                service.Name = service.GetType().Name;
                return service;

            }
            catch (System.MissingMethodException ex) {

                throw new VelmerenFrameworkException("ServiceNotFound", new object[] { typeof(T).Namespace, typeof(T).Name }, ex);
            }
        }

        /// <summary>
        /// Typed twin of CreateService&lt;T&gt;, with the same naming and error wrapping, for
        /// services with their own request and response types.
        /// </summary>
        internal VelmerenAbstractService<TRequest, TResponce> CreateService<TService, TRequest, TResponce>()
             where TService : VelmerenAbstractService<TRequest, TResponce>
             where TRequest : class
             where TResponce : class
        {
            try {
                TService service = Activator.CreateInstance<TService>();
                service.Facade = service.GetType().Namespace;
                service.Name = service.GetType().Name;
                return service;

            }
            catch (System.MissingMethodException ex) {

                throw new VelmerenFrameworkException("ServiceNotFound", new object[] { typeof(TService).Namespace, typeof(TService).Name }, ex);
            }
        }

        /// <summary>
        /// Runs a configured service within this context. Passing true to Execute means no
        /// transaction scope is opened here, and the nested service shares this context's
        /// connection manager, DAO list and user.
        /// </summary>
        public VelmerenServiceContainer InvokeService(string facade, string name, VelmerenServiceContainer container = null)
        {
            VelmerenAbstractService service = CreateService(facade, name);
            VelmerenServiceRequest request = new VelmerenServiceRequest(facade, name, this.userInfo.UserId, this.userInfo.UserName, container);
            VelmerenServiceResponce responce = service.Execute(this, request, true);

            // Execute captures failures instead of throwing them, so this rethrows a captured
            // exception and otherwise returns the output container.
            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        /// <summary>
        /// Same flow as the configured overload, with facade and name taken from T's namespace and
        /// class name.
        /// </summary>
        public VelmerenServiceContainer InvokeService<T>(VelmerenServiceContainer container = null) where T : VelmerenAbstractService
        {
            VelmerenAbstractService service = CreateService<T>();
            VelmerenServiceRequest request = new VelmerenServiceRequest(typeof(T).Namespace, typeof(T).Name, this.userInfo.UserId, this.userInfo.UserName, container);
            VelmerenServiceResponce responce = service.Execute(this, request, true);

            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        /// <summary>
        /// Typed variant: a null request container becomes a new TRequest, and the typed response
        /// container is returned.
        /// </summary>
        public TResponce InvokeService<TService, TRequest, TResponce>(TRequest container = null)
            where TService : VelmerenAbstractService<TRequest, TResponce>
            where TRequest : class
            where TResponce : class
        {
            VelmerenAbstractService<TRequest, TResponce> service = CreateService<TService, TRequest, TResponce>();
            VelmerenServiceRequest<TRequest> request = new VelmerenServiceRequest<TRequest>(typeof(TService).Namespace, typeof(TService).Name, this.userInfo.UserId, this.userInfo.UserName, container);
            VelmerenServiceResponce<TResponce> responce = service.Execute(this, request, true);

            if (null == responce.ServiceException) {
                return responce.Container;
            }

            throw responce.ServiceException;
        }

        /// <summary>
        /// Reads the section on every call; a missing section gives null, which CreateService
        /// reports as ServiceNotFound.
        /// </summary>
        private ServiceElement GetServiceElement(string facade, string name)
        {
            VelmerenContextHandler contextHandler = (VelmerenContextHandler)ConfigurationManager.GetSection("serviceSettings");
            if (null != contextHandler) {
                return contextHandler.Services[facade + "/" + name];
            }

            return null;
        }

        /// <summary>
        /// Disposes each recorded DAO, which releases its command. The connection manager is left
        /// to whoever created it; VelmerenServiceController disposes it in a using block.
        /// </summary>
        internal void CloseDataAccessObjects()
        {
            foreach (var dao in createdDataAccessObjects) {
                dao.Dispose();
            }
        }
    }
}
