// Stand-in for the Windows Phone SDK's Microsoft.Phone.Shell: the app's life-cycle events that InputToolkit listens to.
using System;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnDeactivated()
        {
            this.Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void OnClosing()
        {
            this.Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }
}
