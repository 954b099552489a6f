/*
 * Runs a typed service through a fixed lifecycle: the debug start log, then PreAction, MainAction
 * and PostSuccessAction, then PostAction and the debug end log in every case. Exceptions from the
 * try block are never thrown out; they are stored on the response, logged and passed to
 * PostErrorAction, and callers decide whether to rethrow. When the call is not enlisted in an
 * outer transaction, the three actions run inside a new transaction scope that is completed only
 * after all of them succeed.
 */
using System;
using Velmeren.Common.Log;
using Velmeren.DataAccess;
using Velmeren.Framework.Context;

namespace Velmeren.Framework.Service.Generic
{
    /// <summary>
    /// Typed service; lifecycle and error handling match the non-generic VelmerenAbstractService.
    /// </summary>
    public abstract class VelmerenAbstractService<TRequest, TResponce> : VelmerenBaseService<TRequest, TResponce>
        where TRequest : class
        where TResponce : class
    {
        public abstract void MainAction(VelmerenContext context, VelmerenServiceRequest<TRequest> request, VelmerenServiceResponce<TResponce> responce);

        internal VelmerenServiceResponce<TResponce> Execute(VelmerenContext context, VelmerenServiceRequest<TRequest> request, bool isEnlistTransaction = false)
        {
            // Created before the try so it exists for PostErrorAction and PostAction and is
            // returned even on failure; its container starts as a new TResponce.
            VelmerenServiceResponce<TResponce> responce = new VelmerenServiceResponce<TResponce>(this.Facade, this.Name, context.UserInfo.UserId, context.UserInfo.UserName);

            try {
                
                this.StartDateTime = DateTime.Now;
                this.DebugLogServiceStart(request);

                // False, the default that VelmerenServiceController uses, gives the service its
                // own scope; VelmerenContext.InvokeService passes true, so a nested service opens
                // none.
                if (!isEnlistTransaction) {
                    using (VelmerenDbTransactionScope scope = context.ConnectionManager.CreateTransactionScope()) {
                        this.PreAction(context, request, responce);
                        this.MainAction(context, request, responce);
                        this.PostSuccessAction(context, request, responce);
                        // Reached only if all three actions return normally; an exception skips
                        // it, and the scope is disposed without being completed.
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
                // A failure while logging or in PostErrorAction is logged and swallowed, so the
                // original exception stays on the response; if the first log call throws,
                // PostErrorAction is skipped.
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
                // Runs on success and on failure alike; an exception thrown here is not caught and
                // leaves Execute.
                this.PostAction(context, request, responce);
                this.DebugLogServiceEnd(responce);
                this.EndDateTime = DateTime.Now;
            }

            return responce;
        }

        protected virtual void PreAction(VelmerenContext context, VelmerenServiceRequest<TRequest> request, VelmerenServiceResponce<TResponce> responce) { ; }

        protected virtual void PostAction(VelmerenContext context, VelmerenServiceRequest<TRequest> request, VelmerenServiceResponce<TResponce> responce) { ; }

        protected virtual void PostSuccessAction(VelmerenContext context, VelmerenServiceRequest<TRequest> request, VelmerenServiceResponce<TResponce> responce) { ; }

        protected virtual void PostErrorAction(VelmerenContext context, VelmerenServiceRequest<TRequest> request, VelmerenServiceResponce<TResponce> responce, System.Exception ex) { ; }
    }
}
