namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A notification to write under a driver: DriverDetailEventListener stores its title and message.
    /// </summary>
    public class NotificationData
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
