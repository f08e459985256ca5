/*
 * Shared compile-time settings for the driver app: two enums that number the steps of the
 * registration and mobile-change flows, and a static class of string and float constants. The
 * constants cover date and number formats, storage folder prefixes, payment and trip status codes,
 * dictionary keys, notification channel and topic names, and service endpoints and keys. Because
 * these are const, their values are copied into each call site at compile time, so a change
 * applies only to code that is rebuilt.
 */
namespace ExpressDriver.Helpers
{
    /// <summary>
    /// Values run consecutively from 0: PaymentMethodView is 0, VehicleDetailView is 3 and
    /// PhoneVerfication is 9, so inserting a member shifts every later number.
    /// </summary>
    public enum RegisterView { PaymentMethodView = 0, EssentialInfoView, PersonalInfoView, VehicleDetailView, DriverIdUploadDocView, DriverLicenseUploadDocView, CarLicenseUploadDocView, CarTechnicalValidityUploadDocView, DriverDrugDetectionUploadDocView, PhoneVerfication }

    /// <summary>
    /// MobileNoView is 0 and PhoneVerfication is 1; this member shares a name with the RegisterView
    /// member, but the two enums are separate types.
    /// </summary>
    public enum ChangeMobileView { MobileNoView = 0, PhoneVerfication }

    public static class AppConstant
    {
        /// <summary>
        /// Custom format strings: HH is the 24-hour clock and MM the month, while mm is minutes.
        /// </summary>
        public const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public const string DATE_FORMAT = "yyyy-MM-dd";
        public const string STORAGE_URL = "gs://rideapp-storage.example";
        /// <summary>
        /// Folder prefixes within the storage location; each ends with a slash so a file name can
        /// be appended directly.
        /// </summary>
        public const string STORAGE_PROFILE_IMAGE_URL = "images/ProfileImage/";
        public const string STORAGE_CAR_IMAGE_URL = "images/CarImage/";
        public const string STORAGE_DRIVERIDFRONT_IMAGE_URL = "images/DriverIDFrontImage/";
        public const string STORAGE_DRIVERIDBACK_IMAGE_URL = "images/DriverIDBackImage/";
        public const string STORAGE_DRIVERLICENSEFRONT_IMAGE_URL = "images/DriverLicenseFrontImage/";
        public const string STORAGE_DRIVERLICENSEBACK_IMAGE_URL = "images/driverLicenseBackImage/";
        public const string STORAGE_CARLICENSEFRONT_IMAGE_URL = "images/CarLicenseFrontImage/";
        public const string STORAGE_CARLICENSEBACK_IMAGE_URL = "images/CarLicenseBackImage/";
        public const string STORAGE_CARTECHNICALVALIDITY_IMAGE_URL = "images/CarTechnicalValidityImage/";
        public const string STORAGE_DRIVERDRUGDETECTION_IMAGE_URL = "images/DriverDrugDetectionImage/";
        public const string DATE_FORMAT2 = "dd/MM/yyyy";
        public const string DATE_LONG_FORMAT1 = "MMM dd, yyyy";
        public const string DATETIME_LONG_FORMAT = "dd/MM/yyyy HH:mm";
        /// <summary>
        /// "0.##" keeps at most two decimals and drops trailing zeros, so 3.456 becomes 3.46 and
        /// 3.0 becomes 3; "00" pads an integer to two digits (5 becomes 05), while "0" does not (5
        /// stays 5).
        /// </summary>
        public const string NUMBER_FORMAT = "0.##";
        public const string NUMBER_INT_LEADINGZERO_FORMAT = "00";
        public const string NUMBER_INT_NOLEADINGZERO_FORMAT = "0";
        public const string PAYMENTMETHOD_TYPE_CASH = "CASH";
        public const string PAYMENTMETHOD_TYPE_CREDITDEBIT = "CREDITDEBIT";
        public const string APP_ENTITY_NAME = "expressDriver";
        public const string ENTITY_ACTION_CREATE = "C";
        public const string ENTITY_ACTION_UPDATE = "U";
        public const string CASH = "cash";
        public const string TRIP_STATUS_Normal = "normal";
        public const string TRIP_STATUS_ACCEPTED = "accepted";
        public const string TRIP_STATUS_ARRIVED = "arrived";
        public const string TRIP_STATUS_ONTRIP = "ontrip";
        public const string TRIP_STATUS_CANCELLED = "cancelled";
        public const string TRIP_STATUS_ENDED = "ended";
        public const string KEY_DURATION_TEXT = "DURATION_TEXT";
        public const string KEY_DURATION_VALUE = "DURATION_VALUE";
        public const string KEY_DISTANCE_VALUE = "DISTANCE_VALUE";
        public const string KEY_DISTANCE_TEXT = "DISTANCE_TEXT";
        public const string KEY_DRIVERARRIVED_FLAG = "DRIVERARRIVED_FLAG";
        public const string KEY_NAVSTEPS = "NAV_STEPS";

        /// <summary>
        /// Map zoom levels and polyline width; both zoom constants hold 18.0.
        /// </summary>
        public const float ZOOM_DRIVERLOC_PICKUPLOC = 18.0f;
        public const float ZOOM_DEFAULT = 18.0f;
        public const float MAP_LINE_WIDTH = 30f;

        public const string MS_APPCENTER_KEY = "YOUR_APPCENTER_APP_SECRET";

        public const string WHATSAPP_PACKAGENAME = "com.whatsapp";
        public const string WHATSAPP_PHONENUMBER = "15550000000";
        /// <summary>
        /// Composite format: {0} takes the phone number and {1} the message text, in that order.
        /// </summary>
        public const string WHATSAPP_URL = "https://api.whatsapp.com/send?phone={0}&text={1}";

        public const string NOTIFICATION_CHANNEL_ID = "COMEXPRESSDRIVER_NOTIFICATION_CHANNEL";
        public const string NOTIFICATION_CHANNEL_NAME = "COMEXPRESSDRIVER_NOTIFICATION_CHANNELNAME";
        public const string NOTIFICATION_TOPIC = "EXPRESS_DRIVER_NOTIFICATION";

        public const string NOTIFICATION_REQUEST_CHANNEL_ID = "COMEXPRESSDRIVER_NOTIFICATION_NEWREQUEST_CHANNEL";
        public const string NOTIFICATION_REQUEST_CHANNEL_NAME = "COMEXPRESSDRIVER_NOTIFICATION_NEWREQUEST_CHANNELNAME";

        public const string SENDGRID_API_KEY = "YOUR_SENDGRID_API_KEY";
        public const string SENDGRID_TO_EMAIL = "info@company.example";
        public const string SENDGRID_MSG_BODY_CONTENTTYPE = "text/plain";
        public const string SENDGRID_SENDEMAIL_URL = "https://api.sendgrid.com/v3/mail/send";

        public const string DIRECTIONS_API_URL = "https://maps.googleapis.com/maps/api/directions/json";
        public const string GOOGLE_MAPS_API_KEY = "YOUR_GOOGLE_MAPS_API_KEY";
    }
}
