/*
 * Response type for container-based services, returned by the non-generic Execute; its
 * constructors forward to the generic base, which creates an empty container.
 */
using System.Runtime.Serialization;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Framework.Service
{
    /// <summary>
    /// Non-generic response over VelmerenServiceContainer, serialized under the same contract name
    /// as the generic one.
    /// </summary>
    [DataContract(Name = "ServiceResponce")]
    public class VelmerenServiceResponce : VelmerenServiceResponce<VelmerenServiceContainer>
    {
        public VelmerenServiceResponce()
            : base()
        {
        }

        /// <summary>
        /// Copies the identity fields and then swaps in the given container object for the one the
        /// base just created; ServiceException is not copied and stays null.
        /// </summary>
        internal VelmerenServiceResponce(VelmerenServiceResponce<VelmerenServiceContainer> responce)
            : base(responce.Facade, responce.Name, responce.UserId, responce.UserName)
        {
            this.Container = responce.Container;
        }

        internal VelmerenServiceResponce(string facade, string name, string userId, string userName)
            : base(facade, name, userId, userName)
        {
        }
    }
}
