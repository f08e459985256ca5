namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A phone-book entry, as TrustedContactModel converts to it.
    /// </summary>
    public class PhoneContact
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string PhoneNumber { get; set; }
    }
}
