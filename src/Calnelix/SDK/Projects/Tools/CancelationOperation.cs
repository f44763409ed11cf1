/*
 * Cooperative cancellation flag: Cancel sets it and raises OnCancelRequest, and callers poll
 * CheckCancelation, which throws CancelationOperationException once the flag is set.
 */
using System;

namespace Calnelix.SDK.Projects.Tools
{
    public class CancelationOperation
    {
        public event EventHandler OnCancelRequest;

        public bool CancelationAsked { get; private set; }

        public void Cancel()
        {
            CancelationAsked = true;
            OnCancelRequest?.Invoke(this, null);
        }

        public void CheckCancelation()
        {
            if (CancelationAsked)
                throw new CancelationOperationException();
        }
    }
}
