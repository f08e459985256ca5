using System;
using Xamarin.Essentials;

namespace ExpressDriver.EventListeners
{
    /// <summary>
    /// Declares token events, but GetToken does nothing and no event is raised here.
    /// </summary>
    public class FirebaseMessageEventListener : Java.Lang.Object
    {
        public event System.EventHandler Cancelled;
        // Event that fires when the data snapshot has succesfully completed
        public event System.EventHandler DataChange;
        public event System.EventHandler Successfull;
        public event EventHandler<FirebaseMessageTokenEventArgs> TokenReceived;

        /// <summary>
        /// The Successful handler below is never attached to this listener.
        /// </summary>
        TaskCompletionListeners GetTokenCompletionListener= new TaskCompletionListeners();

        public FirebaseMessageEventListener()
        {
        }

        public void GetToken()
        {
        }

        private void GetTokenCompletionListener_Successful(object sender, EventArgs e)
        {
            if (sender is TaskCompletionListeners tcl)
            {
                // The token is read into a local and dropped, so TokenReceived is not raised.
                var token = tcl.successResult;
            }
 
        }
    }

    /// <summary>
    /// Carries the same Status and Fares fields as TripUpdatesEventArgs.
    /// </summary>
    public class FirebaseMessageTokenEventArgs : EventArgs
    {
        public string Status { get; set; }
        public double Fares { get; set; }
    }
}
