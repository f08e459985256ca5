// Stand-in for Firebase Storage: a working in-memory bucket, fresh for each device. Bytes are kept per
// path; download URLs take Firebase's shape (object path encoded with %2F, ?alt=media) on a
// localhost host, and the image loader stand-in resolves them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Gms.Tasks;
using StandIn;

namespace Firebase.Storage
{
    public class StorageException : FirebaseException
    {
        public StorageException(string message) : base(message) { }
        public int ErrorCode => -13010;
    }

    public class FirebaseStorage : Java.Lang.Object
    {
        public static FirebaseStorage Instance => new FirebaseStorage();
        /// <summary>
        /// The url is ignored and every reference lands in one fixed bucket, unlike Firebase, which
        /// opens the bucket named by the url.
        /// </summary>
        public static FirebaseStorage GetInstance(string url) => Instance;
        public StorageReference Reference => new StorageReference("rideapp-storage.example", "");
        public StorageReference GetReferenceFromUrl(string url)
        {
            var uri = new Uri(url);
            // The whole URL path becomes the object path, so a download URL gives its v0/b/.../o/
            // form rather than the object path Firebase reads out of such a URL.
            return new StorageReference(uri.Host, uri.AbsolutePath.Trim('/'));
        }
        public StorageReference GetReference(string path) => Reference.Child(path);
    }

    public class StorageReference : Java.Lang.Object
    {
        internal StorageReference(string bucket, string path) { Bucket = bucket; Path = path; }
        public string Bucket { get; }
        public string Path { get; }
        public string Name => Path.Split('/').Last();

        public StorageReference Child(string path) =>
            new StorageReference(Bucket, string.Join("/", (Path + "/" + path).Split('/', StringSplitOptions.RemoveEmptyEntries)));

        public UploadTask PutBytes(byte[] bytes)
        {
            Device.Current.Service<StorageServer>().Put(Bucket, Path, bytes);
            var task = new UploadTask();
            // The upload has finished before the task is returned; Firebase's upload runs in the
            // background and completes the task later.
            task.SetResult(new UploadTask.TaskSnapshot(this, bytes.Length));
            return task;
        }

        public UploadTask PutFile(Android.Net.Uri uri)
        {
            try
            {
                using var stream = Device.Current.OpenFile(uri);
                using var copy = new MemoryStream();
                stream.CopyTo(copy);
                return PutBytes(copy.ToArray());
            }
            catch (IOException ex)
            {
                var task = new UploadTask();
                task.SetException(new StorageException("An unknown error occurred: " + ex.Message));
                return task;
            }
        }

        public Task GetDownloadUrl()
        {
            if (Device.Current.Service<StorageServer>().Get(Bucket, Path) == null)
                return Task.FromException(new StorageException("Object does not exist at location."));
            return Task.FromResult(Android.Net.Uri.Parse(StorageServer.Url(Bucket, Path)));
        }
    }

    public abstract class StorageTask : Task { }

    public class UploadTask : StorageTask
    {
        public class TaskSnapshot : Java.Lang.Object
        {
            internal TaskSnapshot(StorageReference storage, long bytes) { Storage = storage; BytesTransferred = bytes; TotalByteCount = bytes; }
            public StorageReference Storage { get; }
            public long BytesTransferred { get; }
            public long TotalByteCount { get; }
        }
    }

    /// <summary>The bucket's objects, kept by the device.</summary>
    public class StorageServer
    {
        private readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();

        public void Put(string bucket, string path, byte[] bytes)
        {
            if (bytes == null) objects.Remove(bucket + "/" + path);
            else objects[bucket + "/" + path] = bytes;
            Device.Current.Log("I/FirebaseStorage: " + (bytes == null ? "deleted " : "stored " + bytes.Length + " bytes at ") + path);
        }

        public byte[] Get(string bucket, string path) => objects.TryGetValue(bucket + "/" + path, out var bytes) ? bytes : null;


        public static string Url(string bucket, string path) =>
            "https://localhost/v0/b/" + bucket + "/o/" + Uri.EscapeDataString(path).Replace("%2f", "%2F") + "?alt=media";

        /// <summary>The bytes a download URL points at, or null.</summary>
        public byte[] Resolve(string url)
        {
            if (url == null || !url.StartsWith("https://localhost/v0/b/")) return null;
            var rest = url.Substring("https://localhost/v0/b/".Length);
            int slash = rest.IndexOf("/o/", StringComparison.Ordinal);
            if (slash < 0) return null;
            var bucket = rest.Substring(0, slash);
            var path = Uri.UnescapeDataString(rest.Substring(slash + 3).Split('?')[0]);
            return Get(bucket, path);
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>Plain stand-in for Firebase Cloud Messaging: this device's registration token.</summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance => new FirebaseMessaging();
        public Task GetToken() => Task.FromResult(Device.Current.Service<MessagingToken>().Token);
    }

    public class MessagingToken
    {
        public string Token { get; } = "fcm-" + Guid.NewGuid().ToString("N");
    }
}

namespace Firebase.Iid
{
    /// <summary>Plain stand-in for Firebase instance ids: this device's messaging token.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance => new FirebaseInstanceId();
        public string Token => StandIn.Device.Current.Service<Firebase.Messaging.MessagingToken>().Token;
    }
}
