/*
 * Holds the identity and timing that generic and non-generic services share, and writes debug logs
 * of a call's input, output and elapsed time. DebugLogServiceStart restarts the stopwatch and
 * DebugLogServiceEnd stops it, so the two must be called as a pair around the work, as Execute
 * does. When debug logging is off, neither method touches the stopwatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using Velmeren.Common.Log;

namespace Velmeren.Framework.Service.Generic
{
	public abstract class VelmerenBaseService<TRequest, TResponce>
		where TRequest : class
		where TResponce : class
	{
        /// <summary>
        /// One stopwatch per service instance. It is timed only while debug logging is enabled, so
        /// with debug off its Elapsed stays at zero unless a subclass starts it.
        /// </summary>
        Stopwatch stopwatch;

        protected VelmerenBaseService() 
		{
            this.stopwatch = new Stopwatch();
		}

		/// <summary>
		/// Set by VelmerenContext after creation, from configuration or from the type's namespace.
		/// </summary>
		public string Facade { get; internal set; }

		public string Name { get; internal set; }

        /// <summary>
        /// Execute sets StartDateTime and EndDateTime from local DateTime.Now, before the start log
        /// and after the end log, so together they span the whole lifecycle including PostAction.
        /// </summary>
        public DateTime StartDateTime { get; internal set; }

        public DateTime EndDateTime { get; internal set; }

        protected Stopwatch Stopwatch { get { return this.stopwatch; } }
		
		protected void DebugLogServiceStart(VelmerenServiceRequest<TRequest> request)
		{
            if (VelmerenLogger.IsDebugEnabled) {
                // Restart rather than Start, so an instance used more than once times each call
                // from zero.
                this.stopwatch.Restart();
                VelmerenLogger.Debug(new StringBuilder()
                    .AppendLine("Service Start")
                    .AppendFormat("Type：{0}", this.GetType().AssemblyQualifiedName).AppendLine()
                    .AppendFormat("Facade：{0}", this.Facade).AppendLine()
                    .AppendFormat("Name：{0}", this.Name).AppendLine()
                    .AppendFormat("User Id：{0}", request.UserId).AppendLine()
                    .AppendFormat("User Name：{0}", request.UserName));

                VelmerenLogger.Debug("---------- Service Input --------------------");
                // The input is dumped between marker lines; a typed request container falls
                // through to the plain object log.
                this.DebugLogContainer(request.Container);
                VelmerenLogger.Debug("---------------------------------------------");
            }
		}

        protected void DebugLogServiceEnd(VelmerenServiceResponce<TResponce> responce)
		{
            if (VelmerenLogger.IsDebugEnabled) {
                // Stopped before the output is logged, so the reported time leaves out the output
                // dump.
                this.stopwatch.Stop();

                VelmerenLogger.Debug("---------- Service Output -------------------");
                this.DebugLogContainer(responce.Container);

                VelmerenLogger.Debug(new StringBuilder().AppendLine()
                    .AppendLine("---------- Service Elapsed Time -------------")
                    .AppendFormat("{0} ({1} msec)", this.stopwatch.Elapsed, this.stopwatch.Elapsed.TotalMilliseconds).AppendLine()
                    .AppendLine("---------------------------------------------"));

                VelmerenLogger.Debug("Service End");
            }
		}

        /// <summary>
        /// A service container is logged entry by entry according to each value's type. A
        /// DataTable, a sequence of key-value sequences such as List&lt;Dictionary&lt;string,
        /// object&gt;&gt;, and a single key-value sequence each get their own logger overload, and
        /// any other value is written inline with its key.
        /// </summary>
        protected void DebugLogContainer(object container)
        {
            if (container is VelmerenServiceContainer) {
                foreach (KeyValuePair<string, object> item in container as VelmerenServiceContainer) {
                    if (item.Value is DataTable) {
                        VelmerenLogger.DebugFormat("{0} : ", item.Key);
                        VelmerenLogger.Debug((DataTable)item.Value, 100);
                    }
                    else if (item.Value is IEnumerable<IEnumerable<KeyValuePair<string, object>>>) {
                        VelmerenLogger.DebugFormat("{0} : ", item.Key);
                        VelmerenLogger.Debug((IEnumerable<IEnumerable<KeyValuePair<string, object>>>)item.Value, 100);
                    }
                    else if (item.Value is IEnumerable<KeyValuePair<string, object>>) {
                        VelmerenLogger.DebugFormat("{0} : ", item.Key);
                        VelmerenLogger.Debug((IEnumerable<KeyValuePair<string, object>>)item.Value);
                    }
                    else {
                        VelmerenLogger.DebugFormat("{0} : {1}", item.Key, item.Value);
                    }
                }
            }
            else {
                // Any other value, including typed request and response objects and null, is
                // handed whole to the logger.
                VelmerenLogger.Debug(container);
            }
        }
	}
}
