using System;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;

namespace Draverix.SystemFrameworks.Security
{
    /// <summary>
    /// While an instance is alive the thread runs as the process identity; Dispose restores the
    /// previous impersonation, so use it in a using block.
    /// </summary>
    public class RevertIdentity : IDisposable
    {
        private WindowsImpersonationContext revertContext;
        private WindowsImpersonationContext impersonateContext;

        /// <summary>
        /// Initializes a new instance of the RevertIdentity class
        /// </summary>
        public RevertIdentity()
        {
            // Cache the principal of the current running process
            WindowsIdentity originalIdentity = WindowsIdentity.GetCurrent();
            // log the situation
            Debug.WriteLine(string.Format("Identity before reverting to process identity: {0}.",
                    originalIdentity == null ? "null" : originalIdentity.Name));

            // Reverting with IntPtr.Zero stops impersonation; the second call impersonates the
            // now-current process identity, giving a context that can be undone.
            try 
            {
                // Revert to self (running process identity) to properly enable impersonate APIs.	
                revertContext = WindowsIdentity.Impersonate(IntPtr.Zero);

                // Impersonate on the initial identity.
                impersonateContext = WindowsIdentity.GetCurrent().Impersonate();
            }
            // dispose structure in case of any exception
            catch 
            {
                //implicit call to Dispose()
                Dispose();
                //rethrow exception
                throw;
            }

            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            // Log the situation.
            Debug.WriteLine(string.Format("Identity after reverting to process identity: {0}.",
                    currentIdentity == null ? "null" : currentIdentity.Name));
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose resources imediatly
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed so it does not report a missed Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases any ressources used by the class.
        /// </summary>
        /// <param name="disposing">Indicates if this method was explicitly called by a user.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Undo is only done when disposing explicitly; a finalizer runs on another thread,
            // where undoing this thread's impersonation has no meaning.
            if (disposing)
            {
                // Clean managed resources
                UndoRevertToSelf();
            }
        }

        // do the actual revert
        private void UndoRevertToSelf()
        {
            // revert if there is an initial context
            if (impersonateContext != null)
            {
                // Undone in reverse order of creation: the process-identity impersonation first,
                // then the revert, which restores the original identity.
                impersonateContext.Undo();
            }

            // undelete the identity to it's original state
            if (revertContext != null)
            {
                revertContext.Undo();
            }

            /// log the result
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            Debug.WriteLine(string.Format("Succesfully rolledback to impersonating identity: {0}. AuthenticationType: {1}.",
                                                            (currentIdentity == null ? "-null-" : currentIdentity.Name),
                                                            (currentIdentity == null ? "-null-" : currentIdentity.AuthenticationType)));
        }

        /// <summary>
        /// Free ressources on gc
        /// </summary>
        ~RevertIdentity() 
        {
            // Simply warn the user.
            Debug.Fail("The user failed to call Dispose() on an RevertIdentity instance. The code was run under original process account, not with impersonation.");

            // also twrite to trace
            Trace.WriteLine("The user failed to call Dispose() on an RevertIdentity instance. The code was run under original process account, not with impersonation.");
            // Call dispose to free to be sure
            Dispose(false);
        }


        #endregion IDisposable Members

     }
}
