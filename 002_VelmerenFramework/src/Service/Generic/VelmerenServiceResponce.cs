/*
 * Serializable response envelope carrying the service's facade, name, caller identity, typed
 * output container and any exception captured during Execute. A null ServiceException means
 * success; Execute fills it in on failure, and the Invoke methods then throw it instead of
 * returning the container.
 */
using System;
using System.Runtime.Serialization;

namespace Velmeren.Framework.Service.Generic
{
    [DataContract(Name = "ServiceResponce")]
    public class VelmerenServiceResponce<T> where T : class
    {
        [DataMember(Name = "Facade", Order = 0)]
        private string facade;

        [DataMember(Name = "Name", Order = 1)]
        private string name;

        [DataMember(Name = "UserId", Order = 2)]
        private string userId;

        [DataMember(Name = "UserName", Order = 3)]
        private string userName;

        /// <summary>
        /// Serialized under "OutputContainer", unlike the request's "Container"; the DataMember
        /// name, not the field or property name, fixes the element name.
        /// </summary>
        [DataMember(Name = "OutputContainer", Order = 4)]
        private T container;

        [DataMember(Name = "ServiceException", Order = 5)]
        private System.Exception serviceException;

        public VelmerenServiceResponce()
        {
            this.facade = string.Empty;
            this.name = string.Empty;
            this.userId = string.Empty;
            this.userName = string.Empty;
            // A new T is created up front so MainAction can write into the container without
            // creating it; T needs a public parameterless constructor.
            this.container = Activator.CreateInstance<T>();
            this.serviceException = null;
        }

        /// <summary>
        /// Execute calls this with the service's facade and name and the context's user; the
        /// exception starts as null, which means success until it is set.
        /// </summary>
        internal VelmerenServiceResponce(string facade, string name, string userId, string userName)
        {
            this.facade = facade;
            this.name = name;
            this.userId = userId;
            this.userName = userName;
            this.container = Activator.CreateInstance<T>();
            this.serviceException = null;
        }

        public string Facade
        {
            get { return facade; }
            internal set { facade = value; }
        }

        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        public string UserId
        {
            get { return userId; }
            internal set { userId = value; }
        }

        public string UserName
        {
            get { return userName; }
            internal set { userName = value; }
        }

        /// <summary>
        /// Unlike the other members, this setter is public, so a service may replace the whole
        /// output container instead of filling the one created here.
        /// </summary>
        public T Container
        {
            get { return container; }
            set { container = value; }
        }

        /// <summary>
        /// Internal setter, written by Execute's catch block.
        /// </summary>
        public System.Exception ServiceException
        {
            get { return serviceException; }
            internal set { serviceException = value; }
        }
    }
}
