// Stand-in for Android.Gms.Tasks of Google Play services: a task that completes with a result or
// an exception; its listeners run on the device's main queue, as on Android.
using System;
using System.Collections.Generic;
using Android.Runtime;
using StandIn;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : IJavaObject { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener : IJavaObject { void OnFailure(Java.Lang.Exception e); }
    public interface IOnCompleteListener : IJavaObject { void OnComplete(Task task); }

    public class Task : Java.Lang.Object
    {
        private readonly List<Action> waiting = new List<Action>();
        private Java.Lang.Object result;

        public bool IsComplete { get; private set; }
        public bool IsSuccessful => IsComplete && Exception == null;
        public Java.Lang.Exception Exception { get; private set; }
        /// <summary>
        /// Play services throws IllegalStateException before completion and
        /// RuntimeExecutionException on failure; this stub throws a plain RuntimeException for
        /// both.
        /// </summary>
        public Java.Lang.Object Result => IsSuccessful ? result : throw new Java.Lang.RuntimeException(Exception?.Message ?? "Task is not yet complete");

        public static Task FromResult(Java.Lang.Object result) { var task = new Task(); task.SetResult(result); return task; }
        public static Task FromException(Java.Lang.Exception exception) { var task = new Task(); task.SetException(exception); return task; }

        /// <summary>
        /// Completing again overwrites the outcome, whereas Play services throws on a second
        /// completion.
        /// </summary>
        public void SetResult(Java.Lang.Object value) { result = value; Complete(); }
        public void SetException(Java.Lang.Exception exception) { Exception = exception; Complete(); }

        private void Complete()
        {
            IsComplete = true;
            foreach (var action in waiting) Device.Current.Post(action);
            waiting.Clear();
        }

        private Task When(Action action)
        {
            if (IsComplete) Device.Current.Post(action); else waiting.Add(action);
            return this;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener) => When(() => { if (IsSuccessful) listener.OnSuccess(result); });
        /// <summary>
        /// The activity is ignored; Play services removes the listener when that activity stops.
        /// </summary>
        public Task AddOnSuccessListener(Android.App.Activity activity, IOnSuccessListener listener) => AddOnSuccessListener(listener);
        public Task AddOnFailureListener(IOnFailureListener listener) => When(() => { if (!IsSuccessful) listener.OnFailure(Exception); });
        public Task AddOnFailureListener(Android.App.Activity activity, IOnFailureListener listener) => AddOnFailureListener(listener);
        public Task AddOnCompleteListener(IOnCompleteListener listener) => When(() => listener.OnComplete(this));
        public Task AddOnCompleteListener(Android.App.Activity activity, IOnCompleteListener listener) => AddOnCompleteListener(listener);

        /// <summary>The task as a .NET task, as the bindings' Async methods give it.</summary>
        public System.Threading.Tasks.Task<Java.Lang.Object> AsAsync()
        {
            var source = new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>();
            When(() => { if (IsSuccessful) source.SetResult(result); else source.SetException(Exception); });
            return source.Task;
        }
    }
}
