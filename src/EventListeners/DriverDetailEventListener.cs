/*
 * Reads and writes driver records under zenvira/drivers/{id} and notification entries under
 * zenvira/notification/{id} in Firebase Realtime Database. Create(string, bool) and
 * GetNotification attach this object as a value listener. Results arrive through OnDataChange or
 * OnCancelled, which store Snapshot or Error before raising DataChange or Cancelled. The Update*
 * methods write single child fields and mostly skip empty values so stored data is kept, while
 * Create(DriverModel) replaces a whole record in one SetValue. Methods wrapped in try report
 * exceptions to App Center Crashes instead of throwing; the others let them reach the caller.
 */
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase;
using Firebase.Database;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
	/// <summary>
	/// Listens to and writes a driver record or its notifications; each write method repoints
	/// driverRef, so Update and UpdateProfile act on whichever path was set last, while
	/// RemoveEventListener detaches from the path the listener was attached to.
	/// </summary>
	public class DriverDetailEventListener : Java.Lang.Object, IValueEventListener
	{
		/// <summary>
		/// Most write methods fill this lazily and then reuse it, while the listener-attaching
		/// methods always fetch it again.
		/// </summary>
		Firebase.Database.FirebaseDatabase database;
		DatabaseReference driverRef;
		/// <summary>
		/// Set only by Create(string, bool) and GetNotification, so the write methods never change
		/// which path gets detached.
		/// </summary>
		DatabaseReference listenerRef;
		public event System.EventHandler Cancelled;
		// Event that fires when the data snapshot has succesfully completed
		public event System.EventHandler DataChange;
		/// <summary>
		/// Overwritten by every callback, so a handler should read it while its event is being
		/// raised.
		/// </summary>
		public DatabaseError Error { get; private set; }
		public DataSnapshot Snapshot { get; private set; }

		public void OnCancelled(DatabaseError error)
		{
			Error = error;
			// fire the Cancelled event
			Cancelled?.Invoke(this, new System.EventArgs());
		}

		public void OnDataChange(DataSnapshot snapshot)
		{
			Snapshot = snapshot;
			// fire the DataChange event
			DataChange?.Invoke(this, new System.EventArgs());
		}

		public void RemoveEventListener()
		{
			// The guard tests driverRef, so after write-only use listenerRef is still null and the
			// null-conditional call detaches nothing, though all three fields are cleared.
			if (driverRef != null)
			{
				listenerRef?.RemoveEventListener(this);

				listenerRef = null;
				driverRef = null;
				database = null;
			}
		}

		public void UpdateDetail(DriverModel model)
		{
			try
			{

				if (this.database == null)
				{
					this.database = AppDataHelper.GetDatabase();
				}

				// Repoints driverRef at this driver, so a later Update or UpdateProfile call
				// writes here.
				driverRef = database.GetReference("zenvira/drivers/" + model.UID);
				if (driverRef != null && model != null)
				{

					// fullname and phone are written unconditionally; in Firebase, setting a null
					// value removes the stored field.
					driverRef.Child("fullname").SetValue(model.FullName);
					driverRef.Child("phone").SetValue(model.Phone);

					if (!string.IsNullOrEmpty(model.Phone))
					{
						// phoneno stores the value AppDataHelper.GetNumber derives from the phone
						// text, next to the raw phone string.
						driverRef.Child("phoneno").SetValue(AppDataHelper.GetNumber(model.Phone));
					}

					// This field and the state, country, country code and profile URL fields below
					// are written only when they hold non-whitespace text, so blank form fields
					// leave stored values untouched.
					if (!string.IsNullOrEmpty(model.Address) && !string.IsNullOrWhiteSpace(model.Address))
					{
						driverRef.Child("address").SetValue(model.Address);
					}

					if (!string.IsNullOrEmpty(model.State) && !string.IsNullOrWhiteSpace(model.State))
					{
						driverRef.Child("state").SetValue(model.State);
					}

					if (!string.IsNullOrEmpty(model.Country) && !string.IsNullOrWhiteSpace(model.Country))
					{
						driverRef.Child("country").SetValue(model.Country);
					}

					if (!string.IsNullOrEmpty(model.CountryCode) && !string.IsNullOrWhiteSpace(model.CountryCode))
					{
						driverRef.Child("countryCode").SetValue(model.CountryCode);
					}

                    if (model.BirthDate is System.DateTime)
                    {
						// Stored as a date-only string in year-month-day order; a null BirthDate
						// leaves any stored birth date unchanged.
						if (model.BirthDate.HasValue)
                        	driverRef.Child("birthDate").SetValue(model.BirthDate.Value.ToString("yyyy-MM-dd"));
                    }

					if (!string.IsNullOrEmpty(model.ProfileUrl) && !string.IsNullOrWhiteSpace(model.ProfileUrl))
					{
						driverRef.Child("profileUrl").SetValue(model.ProfileUrl);
					}

				}
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		public void Update(DriverModel model)
		{
			try
			{
				// Writes only the cancelled trip count, at whatever path driverRef last pointed
				// to; it does nothing until some other method has set driverRef.
				if (driverRef != null && model != null)
				{
					driverRef.Child("cancelledTripCount").SetValue(model.CancelledTripcount);
				}
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// This method and the other untried Update* methods let exceptions reach the caller; here
		/// the email is written even when empty.
		/// </summary>
		public void UpdateEmail(string userId, string email)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + userId);
			driverRef.Child("email").SetValue(email);
		}

		public void UpdateMobile(string userId, string phoneno)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + userId);
			driverRef.Child("phone").SetValue(phoneno);

			// An empty number still overwrites phone but leaves the stored phoneno as it was.
			if (!string.IsNullOrEmpty(phoneno))
			{
				driverRef.Child("phoneno").SetValue(AppDataHelper.GetNumber(phoneno));
			}
		}

		public void UpdateDriverId(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			// Each side's URL is written only when set, so uploading just the front image keeps
			// the stored back image URL.
			if (!string.IsNullOrEmpty(model.DriverIDCardFrontUrl))
			{
				driverRef.Child("driverIDCardFrontUrl").SetValue(model.DriverIDCardFrontUrl);
			}

			if (!string.IsNullOrEmpty(model.DriverIDCardBackUrl))
			{
				driverRef.Child("driverIDCardBackUrl").SetValue(model.DriverIDCardBackUrl);
			}

		}

		public void UpdateDriverLicense(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			if (!string.IsNullOrEmpty(model.DriverLicenseCardFrontUrl))
			{
				driverRef.Child("driverLicenseCardFrontUrl").SetValue(model.DriverLicenseCardFrontUrl);
			}

			if (!string.IsNullOrEmpty(model.DriverLicenseCardBackUrl))
			{
				driverRef.Child("driverLicenseCardBackUrl").SetValue(model.DriverLicenseCardBackUrl);
			}

		}

		public void UpdateCarTechnicalValidityUrl(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			if (!string.IsNullOrEmpty(model.CarTechnicalValidityUrl))
			{
				driverRef.Child("carTechnicalValidityUrl").SetValue(model.CarTechnicalValidityUrl);
			}
		}

		public void UpdateDriverDrugDetectionUrl(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			if (!string.IsNullOrEmpty(model.DriverDrugDetectionUrl))
			{
				driverRef.Child("driverDrugDetectionUrl").SetValue(model.DriverDrugDetectionUrl);
			}
		}

		public void UpdateCarLicense(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			if (!string.IsNullOrEmpty(model.CarLicenseCardFrontUrl))
			{
				driverRef.Child("carLicenseCardFrontUrl").SetValue(model.CarLicenseCardFrontUrl);
			}

			if (!string.IsNullOrEmpty(model.CarLicenseCardBackUrl))
			{
				driverRef.Child("carLicenseCardBackUrl").SetValue(model.CarLicenseCardBackUrl);
			}

		}

		public void UpdateCarPhoto(DriverModel model)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + model.UID);
			if (!string.IsNullOrEmpty(model.CarUrl))
			{
				driverRef.Child("carUrl").SetValue(model.CarUrl);
			}

		}

		public void UpdateFCMToken(string id, string fcmToken)
		{
			if (this.database == null)
			{
				this.database = AppDataHelper.GetDatabase();
			}

			driverRef = database.GetReference("zenvira/drivers/" + id);
			// An empty token is skipped, keeping the previously stored token.
			if (!string.IsNullOrEmpty(fcmToken))
			{
				driverRef.Child("fcmToken").SetValue(fcmToken);
			}
		}

		public void UpdateProfile(DriverModel model)
		{
			try
			{
				// Every field below is written without an emptiness check, so null model values
				// clear those fields in Firebase; driverRef must already point at the intended
				// driver.
				if (driverRef != null && model != null)
				{
					driverRef.Child("fullname").SetValue(model.FullName);
					driverRef.Child("phone").SetValue(model.Phone);
					driverRef.Child("carPlateNo").SetValue(model.CarPlatNo);
					driverRef.Child("profileUrl").SetValue(model.ProfileUrl);
					driverRef.Child("driverIDCardFrontUrl").SetValue(model.DriverIDCardFrontUrl);
					driverRef.Child("driverIDCardBackUrl").SetValue(model.DriverIDCardBackUrl);
					driverRef.Child("driverLicenseCardFrontUrl").SetValue(model.DriverLicenseCardFrontUrl);
					driverRef.Child("driverLicenseCardBackUrl").SetValue(model.DriverLicenseCardBackUrl);
					driverRef.Child("carLicenseCardFrontUrl").SetValue(model.CarLicenseCardFrontUrl);
					driverRef.Child("carLicenseCardBackUrl").SetValue(model.CarLicenseCardBackUrl);
					driverRef.Child("carUrl").SetValue(model.CarUrl);
				}
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		public void Create(DriverModel model)
		{
			try
			{
				if (this.database == null)
				{
					this.database = AppDataHelper.GetDatabase();
				}

				// The whole map is written with one SetValue at this node, which replaces all
				// existing children, including keys not in the map.
				driverRef = database.GetReference("zenvira/drivers/" + model.UID);
				HashMap driver = new HashMap();
				driver.Put("fullname", model.FullName);
				driver.Put("driverCode", model.DriverCode);

				// Referral keys are added only when present, so drivers without a referrer have no
				// referralDriverID, which is the key the driver-code query matches on.
				if (!string.IsNullOrEmpty(model.ReferralDriverCode))
				{
					driver.Put("referralDriverCode", model.ReferralDriverCode);
				}

				if (!string.IsNullOrEmpty(model.ReferralDriverID))
				{
					driver.Put("referralDriverID", model.ReferralDriverID);
				}

				driver.Put("phone", model.Phone);
				if (!string.IsNullOrEmpty(model.Phone))
				{
					driver.Put("phoneno", AppDataHelper.GetNumber(model.Phone));
				}

				driver.Put("email", model.Email);
				// CreatedOn is formatted as given, in 24-hour time, with no time zone conversion.
				driver.Put("created_at", model.CreatedOn.ToString("yyyy-MM-dd HH:mm:ss"));
				driver.Put("carPlateNo", model.CarPlatNo);
				// New drivers start with status and shortTripEnabled both set to the string "0",
				// not a number.
				driver.Put("status", "0");
				driver.Put("shortTripEnabled", "0");
				driver.Put("profileUrl", model.ProfileUrl);
				driver.Put("carUrl", model.CarUrl);

				driver.Put("driverIDCardFrontUrl", model.DriverIDCardFrontUrl);
				driver.Put("driverIDCardBackUrl", model.DriverIDCardBackUrl);

				driver.Put("driverLicenseCardFrontUrl", model.DriverLicenseCardFrontUrl);
				driver.Put("driverLicenseCardBackUrl", model.DriverLicenseCardBackUrl);

				driver.Put("carLicenseCardFrontUrl", model.CarLicenseCardFrontUrl);
				driver.Put("carLicenseCardBackUrl", model.CarLicenseCardBackUrl);

				driver.Put("carTechnicalValidityUrl", model.CarTechnicalValidityUrl);
				driver.Put("driverDrugDetectionUrl", model.DriverDrugDetectionUrl);

				driver.Put("signinMethod", model.SigninMethod);

				if (model.BirthDate is System.DateTime)
                {
					if (model.BirthDate.HasValue)
						driver.Put("birthDate", model.BirthDate.Value.ToString("yyyy-MM-dd"));
                }
				
				driver.Put("country", model.Country);
				driver.Put("countryCode", model.CountryCode);
				driver.Put("address", model.Address);
				driver.Put("state", model.State);
				driver.Put("vehicleBrand", model.VehicleBrand);
				driver.Put("vehicleModel", model.VehicleModel);
				driver.Put("vehicleYear", model.VehicleYear);
				driver.Put("vehicleColor", model.VehicleColor);
				driver.Put("nationalId", model.NationalId);
				driver.Put("fcmToken", model.FCMToken);
				// Both expiry dates are always stored as date-only strings, unlike BirthDate,
				// which is added only when it has a value.
				driver.Put("carLicenseCardExpireDate", model.CarLicenseCardExpireDate.ToString("yyyy-MM-dd"));
				driver.Put("driverLicenseCardExpireDate", model.DriverLicenseCardExpireDate.ToString("yyyy-MM-dd"));

				driverRef.SetValue(driver);
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		public void Create(string driverId, bool isListenerForSingleValue = false)
		{
			try
			{

				database = AppDataHelper.GetDatabase();
				// Setting both references lets RemoveEventListener detach from this path even
				// after write methods repoint driverRef.
				driverRef = listenerRef = database.GetReference("zenvira/drivers/" + driverId);

                // True gives a one-time read; false keeps a persistent listener that fires on
                // every change until RemoveEventListener is called.
                if (isListenerForSingleValue)
				{
					driverRef.AddListenerForSingleValueEvent(this);
				} else
				{
					driverRef.AddValueEventListener(this);
				}
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		public void GetNotification(string driverId)
		{
			try
			{
				database = AppDataHelper.GetDatabase();
				driverRef = listenerRef = database.GetReference("zenvira/notification/" + driverId);

				// Reads this driver's whole notification list once, and subscribers receive it
				// through Snapshot.
				driverRef.AddListenerForSingleValueEvent(this);
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		public void Create(string driverId, NotificationData notification)
		{
			try
			{
				if (database == null)
				{
					database = AppDataHelper.GetDatabase();
				}

				// Push creates a child with a generated key, so each notification is appended
				// instead of overwriting earlier ones.
				driverRef = database.GetReference("zenvira/notification/" + driverId).Push();
				HashMap approval = new HashMap();
				approval.Put("title", notification.Title);
				approval.Put("message", notification.Message);
				// The timestamp comes from the device clock in UTC, not from the server.
				approval.Put("createdOn", System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));

				driverRef.SetValue(approval);
			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}
