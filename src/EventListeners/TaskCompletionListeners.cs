/*
 * Adapts Google Play Services task callbacks to .NET events. One instance can be attached as the
 * success, failure and completion listener, and each callback stores its argument in a public
 * member before it raises the matching event, so handlers read the result, exception or task from
 * the sender.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Tasks;
using Firebase.Storage;
using Java.Lang;
using Java.Util;

namespace ExpressDriver.EventListeners
{
    public class TaskCompletionListeners : Java.Lang.Object, IOnSuccessListener, IOnFailureListener, IOnCompleteListener
    {
        public Java.Lang.Object successResult;
        public Java.Lang.Exception failureException;
        public Android.Gms.Tasks.Task completeTask { get; private set; }
        public Firebase.Storage.UploadTask.TaskSnapshot UploadImageTaskSnapshot;
        public Firebase.Storage.UploadTask CompleteTask;

        public event EventHandler Successful;
        public event EventHandler Failure;
        public event EventHandler Complete;

        /// <summary>
        /// Stored values are never cleared, so a reused instance keeps the last value from each
        /// kind of callback.
        /// </summary>
        public void OnFailure(Java.Lang.Exception e)
        {
            failureException = e;
            Failure?.Invoke(this, new EventArgs());
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            successResult = result;
            Successful?.Invoke(this, new EventArgs());
        }
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            completeTask = task;
            Complete?.Invoke(this, new EventArgs());
        }
    }
}
