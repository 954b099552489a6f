/*
 * Exception whose Message is resolved from a message key through MessageResourceManager when it is
 * constructed. It also keeps the key and any format arguments, so handlers can tell errors apart
 * without parsing the text. The constructors combine a key with optional arguments and an optional
 * inner exception. Because GetMessage catches its own errors, building the message never throws,
 * and the text is fixed by the base constructor before the fields are set.
 */
using System;
using Velmeren.Framework.Common;

namespace Velmeren.Framework.Exception
{
    /// <summary>
    /// t[[[OGN図KX
    /// </summary>
    internal class VelmerenFrameworkException : System.Exception
    {
        /// <summary>
        /// bZ[WL[
        /// </summary>
        private string messageKey;

        /// <summary>
        /// bZ[W߂[^
        /// </summary>
        private object[] messageArgs;

        /// <summary>
        /// RXgN^
        /// </summary>
        public VelmerenFrameworkException()
        {
        }

        /// <summary>
        /// RXgN^
        /// </summary>
        /// <param name="messageKey">bZ[WL[</param>
        public VelmerenFrameworkException(string messageKey)
            : base(MessageResourceManager.GetMessage(messageKey))
        {
            // The key is kept separately because Message holds resolved text, which may be the key
            // itself or unformatted text if the lookup or formatting failed.
            this.messageKey = messageKey;
        }

        /// <summary>
        /// RXgN^
        /// </summary>
        /// <param name="messageKey">bZ[WL[</param>
        /// <param name="messageArgs">bZ[W߂[^</param>
        public VelmerenFrameworkException(string messageKey, object[] messageArgs)
            : base(MessageResourceManager.GetMessage(messageKey, messageArgs))
        {
            this.messageKey = messageKey;
            // The array reference is stored rather than copied, so later changes to it show
            // through MessageArgs but not in Message, which was already formatted.
            this.messageArgs = messageArgs;
        }

        /// <summary>
        /// RXgN^
        /// </summary>
        /// <param name="messageKey">bZ[WL[</param>
        /// <param name="innerException">O</param>
        public VelmerenFrameworkException(string messageKey, System.Exception innerException)
            : base(MessageResourceManager.GetMessage(messageKey), innerException)
        {
            // The inner exception goes to the base constructor and becomes InnerException, and
            // messageArgs stays null here.
            this.messageKey = messageKey;
        }

        /// <summary>
        /// RXgN^
        /// </summary>
        /// <param name="messageKey">bZ[WL[</param>
        /// <param name="messageArgs">bZ[W߂[^</param>
        /// <param name="innerException">O</param>
        public VelmerenFrameworkException(string messageKey, object[] messageArgs, System.Exception innerException)
            : base(MessageResourceManager.GetMessage(messageKey, messageArgs), innerException)
        {
            // Both the message key and its arguments are stored here, alongside the inner
            // exception that the base constructor keeps.
            this.messageKey = messageKey;
            this.messageArgs = messageArgs;
        }

        /// <summary>
        /// bZ[WL[
        /// </summary>
        public virtual string MessageKey
        {
            // Returns null when the parameterless constructor was used.
            get { return this.messageKey; }
        }

        /// <summary>
        /// bZ[W߂[^
        /// </summary>
        public virtual object[] MessageArgs
        {
            // Returns null unless a constructor that takes arguments was used.
            get { return this.messageArgs; }
        }
    }
}
