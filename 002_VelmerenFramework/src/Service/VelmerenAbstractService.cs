/*
 * Runs a service whose input and output are VelmerenServiceContainer dictionaries through the same
 * lifecycle as the typed service: start log, PreAction, MainAction and PostSuccessAction, then
 * PostAction and the end log whatever happens. Failures are stored on the response instead of
 * thrown, then logged and passed to PostErrorAction. Without an outer transaction, the actions
 * share a new scope that is completed only on success. Configuration-based creation in
 * VelmerenContext yields this type, so configured services always run through this class.
 */
using System;
using Velmeren.Common.Log;
using Velmeren.DataAccess;
using Velmeren.Framework.Context;
using Velmeren.Framework.Service.Generic;

namespace Velmeren.Framework.Service
{
    /// <summary>
    /// Non-generic service whose input and output are both VelmerenServiceContainer dictionaries.
    /// </summary>
    public abstract class VelmerenAbstractService 
        : VelmerenBaseService<VelmerenServiceContainer, VelmerenServiceContainer>
    {
        /// <summary>
        /// The one member a service must supply: it reads request.Container and writes into
        /// responce.Container, which already exists as an empty container.
        /// </summary>
        public abstract void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce);

        internal VelmerenServiceResponce Execute(VelmerenContext context, VelmerenServiceRequest request, bool isEnlistTransaction = false)
        {
            // Built before the try so PostErrorAction, PostAction and the caller all receive a
            // response, carrying this service's facade and name and the context's user.
            VelmerenServiceResponce responce = new VelmerenServiceResponce(this.Facade, this.Name, context.UserInfo.UserId, context.UserInfo.UserName);

            try {

                this.StartDateTime = DateTime.Now;
                this.DebugLogServiceStart(request);

                // Controller calls leave this false and get their own scope; nested calls through
                // VelmerenContext.InvokeService pass true and open none.
                if (!isEnlistTransaction) {
                    using (VelmerenDbTransactionScope scope = context.ConnectionManager.CreateTransactionScope()) {
                        this.PreAction(context, request, responce);
                        this.MainAction(context, request, responce);
                        this.PostSuccessAction(context, request, responce);
                        // Skipped when any action throws, so the scope is then disposed without
                        // being completed.
                        scope.Complete();
                    }
                }
                else {
                    this.PreAction(context, request, responce);
                    this.MainAction(context, request, responce);
                    this.PostSuccessAction(context, request, responce);
                }

            }
            catch (System.Exception ex) {
                // Failures here are only logged, so the original exception stays as the result.
                try {
                    responce.ServiceException = ex;
                    VelmerenLogger.Log(ex);
                    this.PostErrorAction(context, request, responce, ex);
                }
                catch (System.Exception logEx) {
                    VelmerenLogger.Log(logEx);
                }
            }
            finally { 
                // Always runs, even after a failure; an exception from PostAction or the end log
                // is not caught here and escapes Execute.
                this.PostAction(context, request, responce);
                this.DebugLogServiceEnd(responce);
                this.EndDateTime = DateTime.Now;
            }

            return responce;
        }

        /// <summary>
        /// All four hooks are empty by default, so a service overrides only the steps it needs.
        /// </summary>
        protected virtual void PreAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce) { ; }

        protected virtual void PostAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce) { ; }

        protected virtual void PostSuccessAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce) { ; }

        protected virtual void PostErrorAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce, System.Exception ex) { ; }
    }
}
