// Stand-in for Microsoft AppCenter (Crashes, Analytics): reports and events go to the device log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) => StandIn.Device.Current?.Log("I/AppCenter: started");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params Microsoft.AppCenter.Crashes.Ingestion.Models.ErrorAttachmentLog[] attachments)
        {
            var where = properties == null ? "" : " [" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "]";
            StandIn.Device.Current?.Log("E/AppCenterCrashes: " + exception.GetType().Name + ": " + exception.Message + where);
        }
    }
}

namespace Microsoft.AppCenter.Crashes.Ingestion.Models
{
    public class ErrorAttachmentLog { }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>The app imports its namespace and sends no events.</summary>
    public class Analytics
    {
    }
}
