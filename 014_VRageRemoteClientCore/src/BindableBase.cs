/*
 * Raises property-change events for bound objects, posting them to the UI thread of MainControl
 * when called from another thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace VRage.RemoteClient.Core
{
    public class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; while null, events fire on the calling thread.
        /// </summary>
        public static Control MainControl;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null) return;
            if (MainControl != null && MainControl.InvokeRequired)
            {
                // The handler is read again when the queued delegate runs, because subscribers may
                // change in the meantime.
                MainControl.BeginInvoke(new Action(() => { var handler = PropertyChanged; if (handler != null) handler.Invoke(this, new PropertyChangedEventArgs(propertyName)); }));
                return;
            }
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
