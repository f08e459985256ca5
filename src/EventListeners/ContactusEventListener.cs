/*
 * Reads the admin contact-us node from the Firebase database once and passes the result on through
 * events. A caller subscribes to DataChange or Cancelled, then calls CreateContactusListener, and
 * the handler reads Snapshot or Error from this listener.
 */
using System;
using ExpressDriver.Helpers;
using Firebase.Database;

namespace ExpressDriver.EventListeners
{
    public class ContactusEventListener : Java.Lang.Object,IValueEventListener
    {

        FirebaseDatabase database;
        DatabaseReference contactusRef;

        public event EventHandler Cancelled;
        public event EventHandler DataChange;

        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }

        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
            DataChange?.Invoke(this, new EventArgs());
        }

        public void RemoveEventListener()
        {
            if (contactusRef != null)
            {
                contactusRef.RemoveEventListener(this);
                contactusRef = null;
                database = null;
            }
        }

        public ContactusEventListener() { }

        public void CreateContactusListener()
        {
            database = AppDataHelper.GetDatabase();
            contactusRef = database.GetReference("zenvira/admin/contactus");
            // A single-value listener fires once with the node's current data, so each
            // CreateContactusListener call raises DataChange or Cancelled at most once.
            contactusRef.AddListenerForSingleValueEvent(this);
        }


    }
}
