/*
 * Calls a named public method on an object through reflection and blocks until the asynchronous
 * operation it returns has finished. A missing method is logged and the call returns without
 * invoking the callback.
 */
using System;
using System.Reflection;
using uDPI.UI;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    public class AbortMethod : IDisposable
    {
        #region Data Members
        protected IWidgetController _Controller = null;
        protected ILogger _Log = null;
        #endregion

        #region Constructors
        public AbortMethod(IWidgetController controller, ILogger log)
        {
            _Controller = controller;
            _Log = log;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The callback is only ever called with true, and only when the invoked method returns an
        /// IAsyncResult that has a wait handle; any other return value ends the call silently.
        /// </summary>
        public void ExecuteAbortMethod(object method, string methodName, AbortMethodCallback resultCallback)
        {

            Type type = method.GetType();
            if (type == null)
            {
                _Log.Error(string.Format("AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to get the methodType", methodName));
                return;
            }

            // GetMethod finds a public method by name alone; an overloaded name makes it throw
            // AmbiguousMatchException.
            MethodInfo abortMethodInfo = type.GetMethod(methodName);
            if (abortMethodInfo == null)
            {
                _Log.Error(string.Format("AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to retrieve from DTM BL", methodName));
                return;
            }

            // Passing null arguments means the target must take no parameters.
            IAsyncResult abortAsyncResult = abortMethodInfo.Invoke(method, null) as IAsyncResult;
            if (abortAsyncResult != null)
            {
                if (abortAsyncResult.AsyncWaitHandle != null)
                {
                    // WaitOne has no timeout, so the calling thread blocks until the operation
                    // signals.
                    abortAsyncResult.AsyncWaitHandle.WaitOne();
                    if (abortAsyncResult.IsCompleted)
                    {
                        resultCallback(true);
                    }
                }
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
             GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subclasses override this to release their own resources; the base version releases
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        { }
        #endregion
    }

}
