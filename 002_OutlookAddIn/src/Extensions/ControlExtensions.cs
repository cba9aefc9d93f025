/*
 * Runs caller-supplied delegates on the thread that owns a WinForms control. Each public method
 * checks InvokeRequired. From another thread it marshals the call through Invoke, which waits, or
 * BeginInvoke, which queues and returns, passing one of two cached delegates that forward to the
 * private ExecuteTask overloads. On the owning thread it calls ExecuteTask directly. Exceptions
 * caught in these methods are logged and not rethrown.
 */
using OutlookAddIn.Log;
using System;
using System.Windows.Forms;

namespace OutlookAddIn.Extensions
{
    static class ControlExtensions
    {
        #region Delegates

        /// <summary>
        /// Receives the whole argument array as one parameter, so any number of values can pass
        /// through a single marshalled call.
        /// </summary>
        public delegate void ArgumentListDelegate(object[] pArgs);
        private delegate void ExecuteTaskWithArgDelegate(ArgumentListDelegate pDelegate, object[] pArgs);
        private delegate void ExecuteTaskDelegate(MethodInvoker pMethodInvoker);

        #endregion

        #region Delegate Variables

        /// <summary>
        /// Invoke and BeginInvoke need a Delegate instance, so these are created once in the static
        /// constructor and shared by every call.
        /// </summary>
        private static readonly ExecuteTaskWithArgDelegate _executeTaskWithArgDelegate;
        private static readonly ExecuteTaskDelegate _executeTaskDelegate;

        #endregion

        #region Constructor 

        static ControlExtensions()
        {
            // Each assignment binds the ExecuteTask overload whose signature matches the field's
            // delegate type.
            _executeTaskDelegate = ExecuteTask;
            _executeTaskWithArgDelegate = ExecuteTask;
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Performs synchronous invocation via a MethodInvoker with an object list as an argument.
        /// </summary>
        public static void PerformSynchronousInvocation(this Control pControl, ArgumentListDelegate pDelegate, object[] pArgs)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    // pDelegate and pArgs become the two parameters of ExecuteTaskWithArgDelegate.
                    // Invoke blocks until the UI thread has run it, and an exception thrown there
                    // surfaces here.
                    pControl.Invoke(_executeTaskWithArgDelegate, new object[] { pDelegate, pArgs });
                }
                else
                {
                    ExecuteTask(pDelegate, pArgs);
                }
            }
            catch (Exception exc)
            {
                // The error is logged with the control's name and swallowed, so the caller gets no
                // signal that the work failed.
                Logger.Log.Error(string.Format("Executing synchronous invocation for control {0}", pControl.Name), exc);
            }
        }

        /// <summary>
        /// Performs synchronous invocation via a MethodInvoker with no arguments.
        /// </summary>
        public static void PerformSynchronousInvocation(this Control pControl, MethodInvoker pMethodInvoker)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    pControl.Invoke(_executeTaskDelegate, new object[] { pMethodInvoker });
                }
                else
                {
                    ExecuteTask(pMethodInvoker);
                }
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Executing synchronous invocation for control {0}", pControl.Name), exc);
            }
        }

        /// <summary>
        /// Performs asynchronous invocation via a MethodInvoker with an object list as an argument.
        /// </summary>
        public static void PerformAsynchronousInvocation(this Control pControl, ArgumentListDelegate pDelegate, object[] pArgs)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    // BeginInvoke returns at once, and the delegate runs later on the UI thread
                    // outside this try block, so only failures while queuing are caught here.
                    pControl.BeginInvoke(_executeTaskWithArgDelegate,
                                          new object[] { pDelegate, pArgs });
                }
                else
                {
                    // On the owning thread this asynchronous variant still runs the delegate
                    // before returning.
                    ExecuteTask(pDelegate, pArgs);
                }
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Executing asynchronous invocation for control {0}", pControl.Name), exc);
            }
        }
        /// <summary>
        /// Performs asynchronous invocation via a MethodInvoker with no arguments.
        /// </summary>
        public static void PerformAsynchronousInvocation(this Control pControl, MethodInvoker pMethodInvoker)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    pControl.BeginInvoke(_executeTaskDelegate,
                                          new object[] { pMethodInvoker });
                }
                else
                {
                    ExecuteTask(pMethodInvoker);
                }
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Executing asynchronous invocation for control {0}", pControl.Name), exc);
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Targets of the cached delegates; they give the marshalled call a fixed signature and
        /// then call the caller's delegate.
        /// </summary>
        private static void ExecuteTask(ArgumentListDelegate pDelegate, object[] pArgs)
        {
            pDelegate(pArgs);
        }

        private static void ExecuteTask(MethodInvoker pMethodInvoker)
        {
            pMethodInvoker();
        }

        #endregion
    }
}
