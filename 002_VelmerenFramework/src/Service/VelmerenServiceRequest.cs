using System.Runtime.Serialization;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Framework.Service
{
    /// <summary>
    /// Shares the contract name ServiceRequest with the generic class, so both serialize the same.
    /// </summary>
    [DataContract(Name = "ServiceRequest")]
    public class VelmerenServiceRequest : VelmerenServiceRequest<VelmerenServiceContainer>
    {
        public VelmerenServiceRequest()
            : base()
        {
        }

        /// <summary>
        /// A null container is replaced with a new empty VelmerenServiceContainer by the base
        /// constructor.
        /// </summary>
        internal VelmerenServiceRequest(string facade, string name, string userId, string userName, VelmerenServiceContainer container) 
            : base(facade, name, userId, userName, container)
        {
        }
    }
}
