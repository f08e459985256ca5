/*
 * Builds a notification from a database snapshot; each missing child leaves its text property
 * null. The body is read from the "message" child, and the time from "createdOn" through
 * UtilityHelper.ConvertToDateTime.
 */
using System;
using ExpressDriver.Helpers;
using Firebase.Database;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A notification under zenvira/notification/{uid}, read from the fields DriverDetailEventListener writes.
    /// </summary>
    public class NotificationModel
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Image { get; set; }
        public DateTime CreatedOn { get; set; }

        public NotificationModel()
        { }

        public NotificationModel(DataSnapshot data)
        {
            Title = data.HasChild("title") ? Convert.ToString(data.Child("title").Value) : null;
            Body = data.HasChild("message") ? Convert.ToString(data.Child("message").Value) : null;
            Image = data.HasChild("image") ? Convert.ToString(data.Child("image").Value) : null;
            // When the helper gives null, whether from a missing createdOn or unreadable text, the
            // time becomes DateTime.MinValue.
            CreatedOn = UtilityHelper.ConvertToDateTime(data.HasChild("createdOn") ? Convert.ToString(data.Child("createdOn").Value) : null) ?? DateTime.MinValue;
        }
    }
}
