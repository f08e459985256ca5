/*
 * Holds the name, image, phone number and email text of one contact, keyed by a string UID.
 */
namespace ExpressDriver.DataModels
{
    public class ContactusModel
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
    }
}
