using System.Resources;

namespace Velmeren.Framework.Resources
{
    /// <summary>
    /// Messages that the framework raises, embedded from MessageResource.resx
    /// </summary>
    internal static class MessageResource
    {
        /// <summary>
        /// Resource manager of the embedded messages
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(MessageResource).FullName, typeof(MessageResource).Assembly);
    }
}
