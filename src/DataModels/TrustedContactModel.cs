/*
 * A rider-based contact that the user marks as trusted for a trip. It adds its own database key, a
 * selection flag and details from the phone's contact book. It can be built from a Firebase
 * snapshot, cloned with Copy, or turned back into a PhoneContact for phone-contact screens.
 */
using Android.Provider;
using Firebase.Database;
using System;

namespace ExpressDriver.DataModels
{
    public class TrustedContactModel : RiderModel
    {
        /// <summary>
        /// The database key of this entry, distinct from the inherited UID of the linked user.
        /// </summary>
        public string TrustedContactUID { get;set; }

        /// <summary>
        /// Never read from the snapshot, so it starts false after loading and is set only by the
        /// UI.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Identifies the entry in the phone's contact book. It stays 0 when loaded without
        /// phoneContactId.
        /// </summary>
        public long PhoneContactId { get; set; }
        public string PhoneContactName { get; set; }
        public string PhoneContactImage { get; set; }
        public string PhoneContactPhoneNumber { get; set; }

        /// <summary>
        /// Maps only the four phone-contact fields. The inherited user fields are left out.
        /// </summary>
        public PhoneContact ConvertToPhoneContact()
        {
            PhoneContact phoneContact = new PhoneContact();
            phoneContact.Id =this.PhoneContactId;
            phoneContact.Name = this.PhoneContactName;
            phoneContact.Image = this.PhoneContactImage;
            phoneContact.PhoneNumber = this.PhoneContactPhoneNumber;
            return phoneContact;
        }

        /// <summary>
        /// Builds a separate instance field by field, so toggling IsSelected on the copy leaves the
        /// original unchanged. Reference-typed values are shared, not cloned.
        /// </summary>
        public TrustedContactModel Copy()
        {
            TrustedContactModel item = new TrustedContactModel();
            item.TrustedContactUID = this.TrustedContactUID;
            item.IsSelected = this.IsSelected;
            item.PhoneContactId = this.PhoneContactId;
            item.PhoneContactName = this.PhoneContactName;
            item.PhoneContactImage = this.PhoneContactImage;
            item.PhoneContactPhoneNumber = this.PhoneContactPhoneNumber;
            item.FullName = this.FullName;
            item.Email = this.Email;
            item.Phone = this.Phone;
            item.PhoneNo = this.PhoneNo;
            item.UID = this.UID;
            item.Status = this.Status;
            item.CreatedOn = this.CreatedOn;
            item.ProfileUrl = this.ProfileUrl;
            item.BirthDate = this.BirthDate;
            item.Country = this.Country;
            item.CountryCode = this.CountryCode;
            item.Address = this.Address;
            item.State = this.State;
            item.SigininMethod = this.SigininMethod;
            return item;
        }

        public TrustedContactModel()
        { }
        /// <summary>
        /// Reads only the keys checked below. phoneContactImage and the other inherited fields stay
        /// unset. Nothing here catches exceptions, so a failure propagates to the caller.
        /// </summary>
        public TrustedContactModel(DataSnapshot data)
        {
            this.TrustedContactUID = data.Key;
            if (data.HasChild("phoneContactId"))
            {
                // Convert.ToInt64 turns "123" into 123 and a null value into 0, but throws on
                // non-numeric text such as "abc".
                this.PhoneContactId = Convert.ToInt64(data.Child("phoneContactId").Value);
            }
            if (data.HasChild("phoneContactName"))
            {
                this.PhoneContactName = Convert.ToString(data.Child("phoneContactName").Value);
            }
            if (data.HasChild("phoneContactPhoneNumber"))
            {
                this.PhoneContactPhoneNumber = Convert.ToString(data.Child("phoneContactPhoneNumber").Value);
            }

            // Lower-case keys such as fullname and phoneno map onto the inherited RiderModel
            // properties.
            if (data.HasChild("fullname"))
            {
                this.FullName = Convert.ToString(data.Child("fullname").Value);
            }

            if (data.HasChild("uid"))
            {
                this.UID = Convert.ToString(data.Child("uid").Value);
            }

            if (data.HasChild("email"))
            {
                this.Email = Convert.ToString(data.Child("email").Value);
            }

            if (data.HasChild("phone"))
            {
                this.Phone = Convert.ToString(data.Child("phone").Value);
            }

            // phone and phoneno are separate keys filling separate properties, and either can be
            // present without the other.
            if (data.HasChild("phoneno"))
            {
                this.PhoneNo = Convert.ToString(data.Child("phoneno").Value);
            }
        }

    }
}
