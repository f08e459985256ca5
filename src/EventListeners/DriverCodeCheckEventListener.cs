/*
 * Runs one-time Firebase queries over zenvira/drivers that find the drivers whose driverCode
 * equals a given code, or whose referralDriverID equals a given driver id. Results reach
 * subscribers through the DataChange or Cancelled events. Callers subscribe first, call Create or
 * CreateAssociatedDriverList, then read Snapshot or Error in the handler.
 */
using ExpressDriver.Helpers;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.EventListeners
{
	public class DriverCodeCheckEventListener : Java.Lang.Object, IValueEventListener
	{
		Firebase.Database.FirebaseDatabase database;

		/// <summary>
		/// Holds the last query built by Create or CreateAssociatedDriverList so
		/// RemoveEventListener can detach from it; a second call replaces it.
		/// </summary>
		Query driverCodeRef;

		public event System.EventHandler Cancelled;
		// Event that fires when the data snapshot has succesfully completed
		public event System.EventHandler DataChange;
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

		public void Create(string drivercode)
		{
			try
			{

				database = AppDataHelper.GetDatabase();
				driverCodeRef = database.GetReference("zenvira/drivers").OrderByChild("driverCode").EqualTo(drivercode);
				// A single-value listener fires once with all matching children, which may be
				// none, and is then dropped by Firebase.
				driverCodeRef.AddListenerForSingleValueEvent(this);

			}
			catch (System.Exception ex)
			{
				// Failures are reported to App Center, not rethrown, so neither event fires and
				// the caller gets no result.
				Crashes.TrackError(ex);
			}
		}

		public void CreateAssociatedDriverList(string driverId)
		{
			try
			{
				database = AppDataHelper.GetDatabase();
				driverCodeRef = database.GetReference("zenvira/drivers").OrderByChild("referralDriverID").EqualTo(driverId);
				driverCodeRef.AddListenerForSingleValueEvent(this);

			}
			catch (System.Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}


		public void RemoveEventListener()
		{
			if (driverCodeRef != null)
			{
				driverCodeRef.RemoveEventListener(this);

				driverCodeRef = null;
				database = null;
			}
		}

	}
}
