/*
 * Serializable request envelope carrying a service's facade, name, caller identity and typed input
 * container. The data contract serializes the private fields in the listed order under fixed
 * names. Both constructors create a new T when no container is given, so the container is never
 * null right after construction.
 */
using System;
using System.Runtime.Serialization;

namespace Velmeren.Framework.Service.Generic
{
    /// <summary>
    /// The non-generic request subclass uses the same contract name, so both serialize as
    /// "ServiceRequest".
    /// </summary>
    [DataContract(Name = "ServiceRequest")]
    public class VelmerenServiceRequest<T> where T : class
    {  
        [DataMember(Name = "Facade", Order = 0)]
        private string facade;

        [DataMember(Name = "Name", Order = 1)]
        private string name;

        [DataMember(Name = "UserId", Order = 2)]
        private string userId;

        [DataMember(Name = "UserName", Order = 3)]
        private string userName;

        [DataMember(Name = "Container", Order = 4)]
        private T container;

        /// <summary>
        /// Starts every string empty; T must have a public parameterless constructor, or
        /// Activator.CreateInstance throws MissingMethodException.
        /// </summary>
        public VelmerenServiceRequest()
        {
            this.facade = string.Empty;
            this.name = string.Empty;
            this.userId = string.Empty;
            this.userName = string.Empty;
            this.container = Activator.CreateInstance<T>();
        }

        internal VelmerenServiceRequest(string facade, string name, string userId, string userName, T container)
        {
            this.facade = facade;
            this.name = name;
            this.userId = userId;
            this.userName = userName;
            // A null container, as when Invoke is called without one, becomes a new T so a service
            // can read from it without checking for null.
            this.container = null == container ? Activator.CreateInstance<T>() : container;
        }

        /// <summary>
        /// The setters are internal, so code outside the assembly can read the envelope fields but
        /// cannot reassign them.
        /// </summary>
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

        public T Container
        {
            get { return container; }
            internal set { container = value; }
        }
    }
}
