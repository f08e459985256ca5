using System;
using System.Globalization;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using ExpressDriver.Helpers;

namespace ExpressDriver.EventListeners
{
    /// <summary>
    /// Reads a driver's record once and adds the referral fee to its cashReferralBalance in a
    /// transaction, so credits that run at the same time each count.
    /// </summary>
    public class UpdateDriverReferralBalance : Java.Lang.Object, IValueEventListener, Transaction.IHandler
    {

        private FirebaseDatabase database;
        private DatabaseReference driverRef;

        private double RechargeFee = 0;
        private string CurrentUserId;
        public event EventHandler Cancelled;
        public event EventHandler DataChange;

        public DatabaseError Error { get; private set; }
        public DataSnapshot Snapshot { get; private set; }

        public void OnCancelled(DatabaseError error)
        {
            Error = error;
            Cancelled?.Invoke(this, new EventArgs());
        }

        public UpdateDriverReferralBalance() { }

        public void OnDataChange(DataSnapshot snapshot)
        {

            Snapshot = snapshot;
            // A DataChange subscriber takes over completely: the event is raised and no balance is
            // written.
            if (DataChange != null)
            {
                DataChange?.Invoke(this, new EventArgs());
                return;
            }

            // When the driver node is missing nothing is written.
            if (snapshot.Value != null)
            {
                // Fetched again here in case RemoveEventListener cleared the fields before this
                // callback ran.
                if (database == null)
                {
                    database = AppDataHelper.GetDatabase();
                }

                if (database != null)
                {
                    if (driverRef == null)
                    {
                        driverRef = database.GetReference("zenvira/drivers/" + CurrentUserId);
                    }

                    if (driverRef != null)
                    {
                        driverRef.Child("cashReferralBalance").RunTransaction(this);
                    }

                }
            }

        }

        /// <summary>
        /// Adds the fee to the balance as the database holds it when the transaction runs. A missing
        /// or unparseable balance counts as 0, so the fee becomes the new balance.
        /// </summary>
        public Transaction.Result DoTransaction(MutableData currentData)
        {
            double currentBalance = 0;
            if (!string.IsNullOrEmpty(Convert.ToString(currentData.Value)))
            {
                double.TryParse(Convert.ToString(currentData.Value), NumberStyles.Float, CultureInfo.InvariantCulture, out currentBalance);
            }

            // For example, a stored "12.5" with a fee of 5 is written back as the string
            // "17.5".
            currentBalance += RechargeFee;
            currentData.Value = Convert.ToString(currentBalance, CultureInfo.InvariantCulture);
            return Transaction.Success(currentData);
        }

        public void OnComplete(DatabaseError error, bool committed, DataSnapshot currentData)
        {
            // Nothing waits for the credit, as nothing waited for the write it replaces.
        }

        public void RemoveEventListener()
        {
            if (driverRef != null)
            {
                driverRef.RemoveEventListener(this);
                driverRef = null;
                database = null;
            }
        }

        /// <summary>
        /// Nothing is registered unless the user id is non-blank and the fee is greater than 0.
        /// </summary>
        public UpdateDriverReferralBalance(string userId, double referralFee)
        {
            if ((!string.IsNullOrEmpty(userId)) &&
               (!string.IsNullOrWhiteSpace(userId)) &&
                (referralFee > 0))
            {

                RechargeFee = referralFee;
                CurrentUserId = userId;
                database = AppDataHelper.GetDatabase();
                driverRef = database.GetReference("zenvira/drivers/" + CurrentUserId);
                // A single-value read fires OnDataChange once, so each instance credits the fee at
                // most once.
                driverRef.AddListenerForSingleValueEvent(this);
            }
        }
    }
}
