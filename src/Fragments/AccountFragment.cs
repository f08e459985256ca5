/*
 * Shows the signed-in driver's account profile and lets the driver edit name, phone and plate and
 * replace eight photos. OnCreate attaches a listener to the driver's record, and
 * DriverDetailEventListener_DataChange builds CurrentDriverModel from each snapshot and fills the
 * form and image views. Each photo button opens an image picker with its own request code, and
 * OnActivityResult shows the picked bitmap, keeps its Uri and sets that photo's pending flag. The
 * confirm button uploads every pending photo to Firebase Storage. Each upload's download URL
 * callback records the URL, sets a saved flag and calls RegisterDriver, which writes the profile
 * only once every pending photo is saved and then clears all flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Android.App;

using Android.Content;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;

using Android.Widget;

using AndroidX.Fragment.App;
using ExpressDriver.Activities;
using ExpressDriver.DataModels;

using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Database;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Crashes;

using FFImageLoading;
using Google.Android.Material.TextField;

namespace ExpressDriver.Fragments
{
    public class AccountFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Extra properties sent with Crashes.TrackError. Every Add is guarded by ContainsKey
        /// because Dictionary.Add throws ArgumentException on a duplicate key, and inside a catch
        /// block that exception would escape the handler.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Composite format string whose {0} receives the exception message, so every error dialog
        /// built from it ends with the raw Message text.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        
        TaskCompletionListeners taskCompletionListener = new TaskCompletionListeners();
        /// <summary>
        /// Created in OnCreate only when a user is signed in. It raises DataChange with the
        /// driver's record snapshot, and its UpdateProfile method is the route by which
        /// RegisterDriver sends the edited profile.
        /// </summary>
        DriverDetailEventListener driverDetailEventListener;

        /// <summary>
        /// Each photo has two listeners. The first receives the result of the file upload. The
        /// second receives the download URL, which is requested only after the upload succeeds.
        /// Each upload makes both anew, so the handlers of an earlier upload do not run again.
        /// </summary>
        TaskCompletionListeners driverImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverIDCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardFrontDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverIDCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverIDCardBackDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners driverLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carLicenseCardFrontCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carLicenseCardBackCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners carImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carImageDownLoadUrlListener = new TaskCompletionListeners();

        /// <summary>
        /// Null until the first snapshot with a value arrives. RegisterDriver and every download
        /// URL callback write into it directly, so they depend on a snapshot having been received.
        /// </summary>
        DriverModel CurrentDriverModel;

        #region Forms Controls
        /// <summary>
        /// Assigned in OnCreateView, written by DriverDetailEventListener_DataChange from the
        /// stored record, and read back by RegisterDriver when the profile is written.
        /// </summary>
        TextInputLayout fullNameText;
        TextInputLayout phoneText;
        TextInputLayout emailText;
        TextInputLayout passwordText;
        TextInputLayout carPlateNoText;

        Button registerButton;
        Button signoutBtn;
        Button driverImageUploadButton;
        /// <summary>
        /// Anchor view for every Snackbar shown after an upload fails, an image URL is stored or
        /// the profile is written.
        /// </summary>
        ScrollView rootView;
        ImageView driverImagView;
        ImageView driverIdCardFrontImagView;
        Button driverIdCardFrontUploadButton;
        ImageView driverIdCardBackImagView;
        Button driverIdCardBackUploadButton;
        ImageView driverLicenseCardFrontImagView;
        Button driverLicenseCardFrontUploadButton;
        ImageView driverLicenseCardBackImagView;
        Button driverLicenseCardBackUploadButton;
        ImageView carLicenseCardFrontImagView;
        Button carLicenseCardFrontUploadButton;
        ImageView carLicenseCardBackImagView;
        Button carLicenseCardBackUploadButton;
        ImageView carImagView;
        Button carImageUploadButton;
        #endregion

        #region Upload Complete Flag
        /// <summary>
        /// Pending flags. Each is set in OnActivityResult when a picked photo decodes and is shown,
        /// read by RegisterButton_Click to decide which uploads to start, and cleared by
        /// RegisterDriver after the profile write. Going by the code, true means picked but not yet
        /// stored.
        /// </summary>
        bool driverImageUploaded;
        bool driverIdCardFrontImagUploaded;
        bool driverIdCardBackImagUploaded;
        bool driverLicenseCardFrontImagUploaded;
        bool driverLicenseCardBackImagUploaded;
        bool carLicenseCardFrontImagUploaded;
        bool carLicenseCardBackImagUploaded;
        bool carImageUploaded;
        #endregion

        #region Save Complete Flag
        /// <summary>
        /// Set by each photo's download URL callback once its URL is in CurrentDriverModel.
        /// RegisterDriver treats a photo as ready when its pending flag is false or both its flags
        /// are true, and it clears both flags of a pair together.
        /// </summary>
        bool driverImageSaved;
        bool driverIdCardFrontImagSaved;
        bool driverIdCardBackImagSaved;
        bool driverLicenseCardFrontImagSaved;
        bool driverLicenseCardBackImagSaved;
        bool carLicenseCardFrontImagSaved;
        bool carLicenseCardBackImagSaved;
        bool carImageSaved;
        #endregion

        #region  File Path 
        /// <summary>
        /// Content Uris of the latest picks, one per photo, with filePath holding the driver's own
        /// photo. A later successful pick replaces each one, and the value is passed to PutFile on
        /// confirm. None is cleared after the profile write, but the cleared pending flag keeps it
        /// from being uploaded again.
        /// </summary>
        Android.Net.Uri filePath;
        Android.Net.Uri driverIdCardFrontImagFilePath;
        Android.Net.Uri driverIdCardBackImagFilePath;
        Android.Net.Uri driverLicenseCardFrontImagFilePath;
        Android.Net.Uri driverLicenseCardBackImagFilePath;
        Android.Net.Uri carLicenseCardFrontImagFilePath;
        Android.Net.Uri carLicenseCardBackImagFilePath;
        Android.Net.Uri carImageFilePath;
        #endregion

        #region Request Id
        /// <summary>
        /// Request codes passed to StartActivityForResult and matched in OnActivityResult. They
        /// send a picked image to its Uri, preview and flag, so they must stay distinct; two photos
        /// sharing a code would route every result to the first matching branch.
        /// </summary>
        private const int PICK_IMAGE_REQUSET = 1000;
        private const int DIDCARDFRONT_IMAGE_REQUSET = 1001;
        private const int DIDCARDBACK_IMAGE_REQUSET = 1002;
        private const int DLICENSECARDFRONT_IMAGE_REQUSET = 1003;
        private const int DLICENSECARDBACK_IMAGE_REQUSET = 1004;
        private const int CARLICENSECARDFRONT_IMAGE_REQUSET = 1005;
        private const int CARLICENSECARDBACK_IMAGE_REQUSET = 1006;
        private const int CAR_IMAGE_REQUSET = 1007;
        #endregion

        #region Firebase
        /// <summary>
        /// Assigned in SetupFireBase. storageRef is the bucket root, and every upload path under it
        /// begins with the current user's uid.
        /// </summary>
        Firebase.Auth.FirebaseAuth mAuth;
        Firebase.Storage.FirebaseStorage storage;
        Firebase.Storage.StorageReference storageRef;
        #endregion

        /// <summary>
        /// Tags crash reports with the class name, then wires the record listener and storage only
        /// for a signed-in user. Exceptions are shown in a dialog and tracked rather than rethrown.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The guard keeps Add from throwing when the key is already present.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "AccountFragment");
                }
                // Without a signed-in user, neither the record listener nor the storage references
                // are set up. The form then stays empty, and mAuth, storage and storageRef remain
                // null.
                var firebaseUser = AppDataHelper.GetCurrentUser();
                if (firebaseUser != null)
                {
                    driverDetailEventListener = new DriverDetailEventListener();
                    // The handler is attached before Create is called, so any DataChange raised
                    // once listening starts already has a subscriber.
                    driverDetailEventListener.DataChange += DriverDetailEventListener_DataChange;
                    driverDetailEventListener.Create(firebaseUser.Uid, true);
                    SetupFireBase();
                }
            }
            catch (Exception ex)
            {
                // ShowError runs before the MethodName tag is added. It catches its own failures,
                // so the TrackError call below still runs.
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Caches the auth instance and a storage reference built from the bucket URL. Every upload
        /// method builds its image path from storageRef, so they all depend on this having run.
        /// </summary>
        void SetupFireBase()
        {
            mAuth = AppDataHelper.GetFirebaseAuth();
            storage = Firebase.Storage.FirebaseStorage.Instance;
            storageRef = storage.GetReferenceFromUrl("gs://YOUR-FIREBASE-BUCKET.appspot.com");
        }

        /// <summary>
        /// Inflates the profile layout, looks up every control and wires the click handlers. A
        /// failure is only tracked and the inflated view is returned anyway, so controls after a
        /// failing lookup stay unassigned and unwired.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.my_account_layout, container, false);
            try
            {
                //forms controls
                fullNameText = (TextInputLayout)view.FindViewById(Resource.Id.driverRegisterFullNameInputLta);
                phoneText = (TextInputLayout)view.FindViewById(Resource.Id.driverRegisterPhoneInputLta);
                emailText = (TextInputLayout)view.FindViewById(Resource.Id.driverRegisterEmailInputLta);
                // Email is shown read-only. RegisterDriver never copies it back into the model, so
                // it changes only through the stored record.
                emailText.EditText.Enabled = false;
                passwordText = (TextInputLayout)view.FindViewById(Resource.Id.driverRegisterPasswordInputLta);
                // Gone removes the password input from the layout entirely, and nothing in this
                // screen reads it.
                passwordText.Visibility = ViewStates.Gone;
                carPlateNoText = (TextInputLayout)view.FindViewById(Resource.Id.driverCarPlateNoInputLta);
                rootView = (ScrollView)view.FindViewById(Resource.Id.rootView);
                registerButton = (Button)view.FindViewById(Resource.Id.confirmRegistrationButton);
                signoutBtn = (Android.Widget.Button)view.FindViewById(Resource.Id.signoutBtn);
                driverImageUploadButton = (Button)view.FindViewById(Resource.Id.driverImageUploadButton);
                driverImagView = view.FindViewById<ImageView>(Resource.Id.driverImageView);

                // Register and sign-out handlers are attached here. The photo buttons below follow
                // one pattern: an ImageView for the preview and a button whose handler opens the
                // picker with that photo's request code.
                registerButton.Click += RegisterButton_Click;
                registerButton.Enabled = true;
                signoutBtn.Click += SignoutBtn_Click;
                driverImageUploadButton.Click += DriverImageUploadButton_Click;

                driverIdCardFrontImagView = view.FindViewById<ImageView>(Resource.Id.driverIdCardFrontImageView);
                driverIdCardFrontUploadButton = (Button)view.FindViewById(Resource.Id.driverIdCardFrontUploadButton);

                driverIdCardFrontUploadButton.Click += DriverIdCardFrontUploadButton_Click;

                driverIdCardBackImagView = view.FindViewById<ImageView>(Resource.Id.driverIdCardBackImageView);
                driverIdCardBackUploadButton = (Button)view.FindViewById(Resource.Id.driverIdCardBackUploadButton);

                driverIdCardBackUploadButton.Click += DriverIdCardBackUploadButton_Click;

                driverLicenseCardFrontImagView = view.FindViewById<ImageView>(Resource.Id.driverLicenseCardFrontImageView);
                driverLicenseCardFrontUploadButton = (Button)view.FindViewById(Resource.Id.driverLicenseCardFrontUploadButton);

                driverLicenseCardFrontUploadButton.Click += DriverLicenseCardFrontUploadButton_Click;

                driverLicenseCardBackImagView = view.FindViewById<ImageView>(Resource.Id.driverLicenseCardBackImageView);
                driverLicenseCardBackUploadButton = (Button)view.FindViewById(Resource.Id.driverLicenseCardBackUploadButton);

                driverLicenseCardBackUploadButton.Click += DriverLicenseCardBackUploadButton_Click;

                carLicenseCardFrontImagView = view.FindViewById<ImageView>(Resource.Id.carLicenseCardFrontImageView);
                carLicenseCardFrontUploadButton = (Button)view.FindViewById(Resource.Id.carLicenseCardFrontUploadButton);

                carLicenseCardFrontUploadButton.Click += CarLicenseCardFrontUploadButton_Click;

                carLicenseCardBackImagView = view.FindViewById<ImageView>(Resource.Id.carLicenseCardBackImageView);
                carLicenseCardBackUploadButton = (Button)view.FindViewById(Resource.Id.carLicenseCardBackUploadButton);

                carLicenseCardBackUploadButton.Click += CarLicenseCardBackUploadButton_Click;

                carImagView = view.FindViewById<ImageView>(Resource.Id.carImageView);
                carImageUploadButton = (Button)view.FindViewById(Resource.Id.carImageUploadButton);

                carImageUploadButton.Click += CarImageUploadButton_Click;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return view;
        }


        /// <summary>
        /// Signs out of Firebase only when auth was set up, then opens LoginActivity and finishes
        /// the host activity, so Back does not return to this account screen.
        /// </summary>
        private void SignoutBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (mAuth != null)
                {
                    mAuth.SignOut();
                }
                Intent intent = new Intent(Activity, typeof(LoginActivity));
                StartActivity(intent);
                Activity.Finish();
            }
            catch (Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "SignoutBtn_Click");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Starts one upload for each pending photo. Each upload finishes asynchronously and calls
        /// RegisterDriver itself, so the profile write waits for the last stored photo. For
        /// example, with only the car image picked, only UploadCarImageToStore starts here, and the
        /// text fields are saved when its URL arrives.
        /// </summary>
        void RegisterButton_Click(object sender, EventArgs e)
        {
            if (driverImageUploaded)
            {
                UploadProfileImageToStore(filePath);
            }

            if (driverIdCardFrontImagUploaded)
            {
                UploadDriverIDCardFrontImageToStore(driverIdCardFrontImagFilePath);
            }

            if (driverIdCardBackImagUploaded)
            {
                UploadDriverIDCardBackImageToStore(driverIdCardBackImagFilePath);
            }

            if (driverLicenseCardFrontImagUploaded)
            {
                UploadDriverLicenseCardFrontImageToStore(driverLicenseCardFrontImagFilePath);
            }

            if (driverLicenseCardBackImagUploaded)
            {
                UploadDriverLicenseCardBackImageToStore(driverLicenseCardBackImagFilePath);
            }

            if (carLicenseCardFrontImagUploaded)
            {
                UploadCarLicenseCardFrontImageToStore(carLicenseCardFrontImagFilePath);
            }

            if (carLicenseCardBackImagUploaded)
            {
                UploadCarLicenseCardBackImageToStore(carLicenseCardBackImagFilePath);
            }

            if (carImageUploaded)
            {
                UploadCarImageToStore(carImageFilePath);
            }

            // The pending flags are still true at this point because the uploads have only
            // started, so this branch runs only when no photo was picked at all. The profile is
            // then written at once.
            if (!driverImageUploaded && !driverIdCardFrontImagUploaded && !driverIdCardBackImagUploaded && !driverLicenseCardFrontImagUploaded && !driverLicenseCardBackImagUploaded && !carLicenseCardFrontImagUploaded && !carLicenseCardBackImagUploaded && !carImageUploaded)
            {
                RegisterDriver();
            }
        }

        /// <summary>
        /// Writes the edited profile only when every photo is either not pending or already saved;
        /// otherwise it does nothing and waits for the next download URL callback. Trace with the
        /// driver photo and ID front pending: the photo's callback sets driverImageSaved and calls
        /// here, but the ID front check fails. When the ID front URL arrives every check passes,
        /// and the write happens once.
        /// </summary>
        void RegisterDriver()
        {
            try
            {
                // Each condition reads: this photo was not picked, or it was picked and its URL
                // has been stored.
                if ((driverIdCardFrontImagSaved && driverIdCardFrontImagUploaded) || !driverIdCardFrontImagUploaded)
                {
                    if ((driverImageSaved && driverImageUploaded) || !driverImageUploaded)
                    {
                        if ((driverIdCardBackImagSaved && driverIdCardBackImagUploaded) || !driverIdCardBackImagUploaded)
                        {
                            if ((driverLicenseCardFrontImagSaved && driverLicenseCardFrontImagUploaded) || !driverLicenseCardFrontImagUploaded)
                            {
                                if ((driverLicenseCardBackImagSaved && driverLicenseCardBackImagUploaded) || !driverLicenseCardBackImagUploaded)
                                {
                                    if ((carLicenseCardFrontImagSaved && carLicenseCardFrontImagUploaded) || !carLicenseCardFrontImagUploaded)
                                    {
                                        if ((carLicenseCardBackImagSaved && carLicenseCardBackImagUploaded) || !carLicenseCardBackImagUploaded)
                                        {
                                            if ((carImageSaved && carImageUploaded) || !carImageUploaded)
                                            {
                                                // The text fields are read when the last upload
                                                // completes, not when confirm was tapped, so edits
                                                // typed in between are included.
                                                CurrentDriverModel.CarPlatNo = carPlateNoText.EditText.Text;
                                                CurrentDriverModel.Phone = phoneText.EditText.Text;
                                                CurrentDriverModel.FullName = fullNameText.EditText.Text;

                                                // UpdateProfile receives the whole model, including
                                                // the image URLs the callbacks stored. The same
                                                // model is then saved locally.
                                                driverDetailEventListener.UpdateProfile(CurrentDriverModel);

                                                PrfilePreference.SaveDriverToLocal(CurrentDriverModel);

                                                // Clearing every pair resets the screen, so the next
                                                // confirm uploads only photos picked after this
                                                // write. The Uri fields keep their values but are
                                                // ignored while their flags are false.
                                                driverIdCardFrontImagSaved = driverIdCardFrontImagUploaded = false;

                                                driverImageSaved = driverImageUploaded = false;

                                                driverIdCardBackImagSaved = driverIdCardBackImagUploaded = false;

                                                driverLicenseCardFrontImagSaved = driverLicenseCardFrontImagUploaded = false;

                                                driverLicenseCardBackImagSaved = driverLicenseCardBackImagUploaded = false;

                                                carLicenseCardFrontImagSaved = carLicenseCardFrontImagUploaded = false;

                                                carLicenseCardBackImagSaved = carLicenseCardBackImagUploaded = false;

                                                carImageSaved = carImageUploaded = false;
                                                Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_profile_updated), Snackbar.LengthShort).Show();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are shown and tracked, and all flags are left as they were. One such
                // failure is CurrentDriverModel still being null because no snapshot with a value
                // has arrived.
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Updates CurrentDriverModel from the latest driver snapshot and refreshes every text
        /// field and image view from it. Fields missing from the snapshot keep their current model
        /// values, except the name, the trip count and the ratings, which fall back to defaults.
        /// </summary>
        void DriverDetailEventListener_DataChange(object sender, EventArgs e)
        {
            DriverDetailEventListener dirverListnerObj = null;
            DataSnapshot userData = null;
            // Defaults used when a key is absent or cannot be parsed. The count and both ratings
            // are written into the model on every snapshot, so a missing key sets them to 0
            // instead of keeping an older value.
            bool prevStatus = false;
            int cancelledTripcount = 0;
            float totalRaiting = 0.0f;
            float numRatings = 0.0f;

            try
            {
                // Only a DriverDetailEventListener sender carries the snapshot, so any other
                // sender is ignored.
                if (sender != null && sender is DriverDetailEventListener)
                {
                    dirverListnerObj = sender as DriverDetailEventListener;
                    userData = dirverListnerObj.Snapshot;
                    // GetPreviousStatus is converted only when it returns non-empty text;
                    // otherwise prevStatus stays false.
                    if (!string.IsNullOrEmpty(AppDataHelper.GetPreviousStatus()))
                    {
                        prevStatus = AppDataHelper.GetPreviousStatus().ConvertToBool();
                    }

                    // A null Value means there is no record at the listened path, so the model and
                    // form are left unchanged.
                    if (userData.Value != null)
                    {
                        // The model is created once from the whole record and then updated in
                        // place, so image URLs set by finished uploads survive until the next
                        // snapshot overwrites them, and the fields this form does not show are
                        // kept when the profile is saved locally.
                        if (CurrentDriverModel == null)
                        {
                            CurrentDriverModel = new DriverModel(userData);
                        }

                        // The record's key becomes the driver's UID in the model.
                        CurrentDriverModel.UID = userData.Key;
                        // Unlike the other text fields, a missing fullname clears the name to an
                        // empty string instead of keeping the previous value.
                        CurrentDriverModel.FullName = userData.HasChild("fullname") ? userData.Child("fullname").Value.ToString() : "";
                        if (userData.HasChild("status"))
                        {
                            // Case-insensitive text comparison: a value whose text is "1" gives
                            // true, and "0", "true" or any other text gives false. Without a
                            // status key, the model keeps its current value.
                            CurrentDriverModel.Status = string.Compare(Convert.ToString(userData.Child("status").Value), "1", true) == 0 ? true : false;
                        }

                        if (userData.HasChild("phone"))
                        {
                            CurrentDriverModel.Phone = (userData.Child("phone")) != null ? userData.Child("phone").Value.ToString() : string.Empty;
                        }

                        if (userData.HasChild("carPlateNo"))
                        {
                            CurrentDriverModel.CarPlatNo = (userData.Child("carPlateNo")) != null ? userData.Child("carPlateNo").Value.ToString() : string.Empty;
                        }

                        if (userData.HasChild("profileUrl"))
                        {
                            CurrentDriverModel.ProfileUrl = (userData.Child("profileUrl")) != null ? userData.Child("profileUrl").Value.ToString() : string.Empty;
                        }

                        if (userData.HasChild("email"))
                        {
                            CurrentDriverModel.Email = (userData.Child("email")) != null ? userData.Child("email").Value.ToString() : string.Empty;
                        }

                        // PreviusStatus comes from AppDataHelper, not from the snapshot.
                        CurrentDriverModel.PreviusStatus = prevStatus;

                        // Convert.ToString returns an empty string for a null object, so an image
                        // URL child whose Value is null becomes empty instead of throwing.
                        if (userData.HasChild("driverIDCardFrontUrl"))
                        {
                            CurrentDriverModel.DriverIDCardFrontUrl = Convert.ToString(userData.Child("driverIDCardFrontUrl").Value);
                        }

                        if (userData.HasChild("driverIDCardBackUrl"))
                        {
                            CurrentDriverModel.DriverIDCardBackUrl = Convert.ToString(userData.Child("driverIDCardBackUrl").Value);
                        }

                        if (userData.HasChild("driverLicenseCardFrontUrl"))
                        {
                            CurrentDriverModel.DriverLicenseCardFrontUrl = Convert.ToString(userData.Child("driverLicenseCardFrontUrl").Value);
                        }

                        if (userData.HasChild("driverLicenseCardBackUrl"))
                        {
                            CurrentDriverModel.DriverLicenseCardBackUrl = Convert.ToString(userData.Child("driverLicenseCardBackUrl").Value);
                        }

                        if (userData.HasChild("carLicenseCardFrontUrl"))
                        {
                            CurrentDriverModel.CarLicenseCardFrontUrl = Convert.ToString(userData.Child("carLicenseCardFrontUrl").Value);
                        }

                        if (userData.HasChild("carLicenseCardBackUrl"))
                        {
                            CurrentDriverModel.CarLicenseCardBackUrl = Convert.ToString(userData.Child("carLicenseCardBackUrl").Value);
                        }

                        if (userData.HasChild("carUrl"))
                        {
                            CurrentDriverModel.CarUrl = Convert.ToString(userData.Child("carUrl").Value);
                        }

                        // int.TryParse sets its out value to 0 on failure. Text such as "3.0" or
                        // "abc" leaves a count of 0, while "3" gives 3.
                        if (userData.HasChild("cancelledTripCount") && !string.IsNullOrEmpty(Convert.ToString(userData.Child("cancelledTripCount").Value)))
                        {
                            int.TryParse(Convert.ToString(userData.Child("cancelledTripCount").Value), out cancelledTripcount);
                        }
                        CurrentDriverModel.CancelledTripcount = cancelledTripcount;

                        // SigninMethod is updated only when the key holds non-empty text;
                        // otherwise the model keeps its current value.
                        if (userData.HasChild("signinMethod") && !string.IsNullOrEmpty(Convert.ToString(userData.Child("signinMethod").Value)))
                        {
                            CurrentDriverModel.SigninMethod = userData.Child("signinMethod").Value.ToString();
                        }

                        if (userData.HasChild("totalRating") && !string.IsNullOrEmpty(Convert.ToString(userData.Child("totalRating").Value)))
                        {
                            // Parsed with the invariant culture, so "4.5" gives 4.5 even on a
                            // device whose culture uses a comma as the decimal separator. A failed
                            // parse leaves 0.
                            float.TryParse(Convert.ToString(userData.Child("totalRating").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out totalRaiting);
                        }
                        CurrentDriverModel.TotalRating = totalRaiting;

                        if (userData.HasChild("numRatings") && !string.IsNullOrEmpty(Convert.ToString(userData.Child("numRatings").Value)))
                        {
                            float.TryParse(Convert.ToString(userData.Child("numRatings").Value), NumberStyles.Float, CultureInfo.InvariantCulture, out numRatings);
                        }
                        CurrentDriverModel.NumRatings = numRatings;

                        // These writes use controls assigned in OnCreateView, so a snapshot
                        // arriving before the view exists throws and is handled by the catch
                        // below.
                        fullNameText.EditText.Text = CurrentDriverModel.FullName;
                        phoneText.EditText.Text = CurrentDriverModel.Phone;
                        emailText.EditText.Text = CurrentDriverModel.Email;
                        carPlateNoText.EditText.Text = CurrentDriverModel.CarPlatNo;

                        // Each image is loaded with FFImageLoading, retried up to three times 200
                        // ms apart and downsampled with 500 by 500 as the target before being set
                        // on its view. The loads run on every snapshot, so stored images replace
                        // whatever preview a view showed.
                        ImageService.Instance.LoadUrl(CurrentDriverModel.ProfileUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(driverImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.DriverIDCardFrontUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(driverIdCardFrontImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.DriverIDCardBackUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(driverIdCardBackImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.DriverLicenseCardFrontUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(driverLicenseCardFrontImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.DriverLicenseCardBackUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(driverLicenseCardBackImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.CarLicenseCardFrontUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(carLicenseCardFrontImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.CarLicenseCardBackUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(carLicenseCardBackImagView);

                        ImageService.Instance.LoadUrl(CurrentDriverModel.CarUrl)
                            .Retry(3, 200)
                            .DownSample(500, 500)
                            .Into(carImagView);
                    }
                }
            }
            catch (Exception ex)
            {
                // The MethodName tag is added only if no earlier failure has already set it.
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "DriverDetailEventListener_DataChange");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Shows a modal AppCompat alert with one Ok button. It is called from the catch blocks, so
        /// its own failures are tracked here and not thrown back into them.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Context);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                // The Ok button disposes the builder, and Show creates and displays the dialog
                // from it.
                alert.SetNegativeButton("Ok", (senderAlert, args) => { alert.Dispose(); });
                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ShowError");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        #region Image Uploaders
        /// <summary>
        /// The photo button handlers differ only in the request code passed to ChooseImage, which
        /// decides which photo the picked image fills.
        /// </summary>
        void CarImageUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(CAR_IMAGE_REQUSET);
        }

        void DriverIdCardFrontUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(DIDCARDFRONT_IMAGE_REQUSET);
        }

        void DriverIdCardBackUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(DIDCARDBACK_IMAGE_REQUSET);
        }

        void DriverLicenseCardFrontUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(DLICENSECARDFRONT_IMAGE_REQUSET);
        }

        void DriverLicenseCardBackUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(DLICENSECARDBACK_IMAGE_REQUSET);
        }

        void CarLicenseCardFrontUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(CARLICENSECARDFRONT_IMAGE_REQUSET);
        }

        void CarLicenseCardBackUploadButton_Click(object sender, System.EventArgs e)
        {
            ChooseImage(CARLICENSECARDBACK_IMAGE_REQUSET);
        }

        void DriverImageUploadButton_Click(object sender, EventArgs e)
        {
            ChooseImage(PICK_IMAGE_REQUSET);
        }

        /// <summary>
        /// Opens a chooser over apps that answer ACTION_GET_CONTENT for any image type. The result
        /// comes back through OnActivityResult with requestId as its requestCode. A failure to
        /// start the picker is shown and tracked.
        /// </summary>
        void ChooseImage(int requestId)
        {
            try
            {
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), requestId);
            }
            catch (Exception ex)
            {
                ShowError("Choose Image", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends a picker result, by request code, to one photo's Uri field, preview and pending
        /// flag. A cancelled pick, a missing Intent or a missing Data Uri matches no branch, so the
        /// previous pick and flag stay as they were.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (requestCode == PICK_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    // The Uri is stored before decoding, so a pick that fails to decode still
                    // replaces the earlier Uri, although its flag is cleared.
                    filePath = data.Data;
                    try
                    {
                        // The flag is set only after the bitmap decodes and is shown, and cleared
                        // when it does not, so a photo that cannot be read is never uploaded on
                        // confirm.
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, filePath);
                        driverImagView.SetImageBitmap(bitmap);
                        driverImageUploaded = true;
                    }
                    catch (IOException e)
                    {
                        driverImageUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == DIDCARDFRONT_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    // ID card front follows the same store, decode, show and flag sequence as the
                    // driver photo, and so does every later branch with its own fields.
                    driverIdCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, driverIdCardFrontImagFilePath);
                        driverIdCardFrontImagView.SetImageBitmap(bitmap);
                        driverIdCardFrontImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        driverIdCardFrontImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == DIDCARDBACK_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    driverIdCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, driverIdCardBackImagFilePath);
                        driverIdCardBackImagView.SetImageBitmap(bitmap);
                        driverIdCardBackImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        driverIdCardBackImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == DLICENSECARDFRONT_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, driverLicenseCardFrontImagFilePath);
                        driverLicenseCardFrontImagView.SetImageBitmap(bitmap);
                        driverLicenseCardFrontImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        driverLicenseCardFrontImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == DLICENSECARDBACK_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, driverLicenseCardBackImagFilePath);
                        driverLicenseCardBackImagView.SetImageBitmap(bitmap);
                        driverLicenseCardBackImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        driverLicenseCardBackImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == CARLICENSECARDFRONT_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    carLicenseCardFrontImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, carLicenseCardFrontImagFilePath);
                        carLicenseCardFrontImagView.SetImageBitmap(bitmap);
                        carLicenseCardFrontImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        carLicenseCardFrontImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == CARLICENSECARDBACK_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    carLicenseCardBackImagFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, carLicenseCardBackImagFilePath);
                        carLicenseCardBackImagView.SetImageBitmap(bitmap);
                        carLicenseCardBackImagUploaded = true;
                    }
                    catch (IOException e)
                    {
                        carLicenseCardBackImagUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
                else if (requestCode == CAR_IMAGE_REQUSET && resultCode == (int)Result.Ok && data != null && data.Data != null)
                {
                    carImageFilePath = data.Data;
                    try
                    {
                        Bitmap bitmap = MediaStore.Images.Media.GetBitmap(Context.ContentResolver, carImageFilePath);
                        carImagView.SetImageBitmap(bitmap);
                        carImageUploaded = true;
                    }
                    catch (IOException e)
                    {
                        carImageUploaded = false;
                        ShowError("Choose Image", string.Format(ERROR_TEMPLATE, e.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("OnActivityResult", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        #endregion

        #region Image Uploader
        /// <summary>
        /// Uploads the driver photo to uid/images/ProfileImage/&lt;guid&gt; and requests the
        /// download URL once the upload succeeds. If the model already holds a profile URL, its
        /// last path segment is reused as guid, so the new file goes to the same storage path as
        /// the stored one. Otherwise a fresh GUID names it.
        /// </summary>
        public void UploadProfileImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.ProfileUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.ProfileUrl);
                }

                // The uid child makes each user's images a separate subtree of the bucket.
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/ProfileImage/" + guid);

                driverImageCompletionListener = new TaskCompletionListeners();
                driverImageDownLoadUrlListener = new TaskCompletionListeners();
                // PutFile starts the upload at once, and the completion listener passed here
                // receives both its success and its failure.
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(driverImageCompletionListener)
                    .AddOnSuccessListener(driverImageCompletionListener);

                // The download URL is requested only after the upload succeeds, and only its
                // success is listened for.
                driverImageCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverImageDownLoadUrlListener);
                    }
                };

                // A failed upload only shows a message. driverImageSaved stays false and
                // RegisterDriver is not called from here.
                driverImageCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_imag_upl_fail), Snackbar.LengthShort).Show();
                };

                driverImageDownLoadUrlListener.Successful += (o, g) =>
                {
                    // successResult holds the URL object, and Convert.ToString stores its text in
                    // the model before the saved flag is checked by RegisterDriver.
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverImageSaved = true;
                        CurrentDriverModel.ProfileUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_imag_saved), Snackbar.LengthShort).Show();
                        // Every completing upload calls RegisterDriver, but only the call made
                        // after the last pending photo is saved passes all of its checks.
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Profile Image", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow as the profile photo for the ID card front under images/DriverIdCardFront. It
        /// reuses the guid from DriverIDCardFrontUrl when that is set and sets
        /// driverIdCardFrontImagSaved once the URL is stored.
        /// </summary>
        public void UploadDriverIDCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverIDCardFrontUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.DriverIDCardFrontUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/DriverIdCardFront/" + guid);

                driverIDCardFrontCompletionListener = new TaskCompletionListeners();
                driverIDCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(driverIDCardFrontCompletionListener)
                    .AddOnSuccessListener(driverIDCardFrontCompletionListener);


                driverIDCardFrontCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDCardFrontDownLoadUrlListener);
                    }
                };

                driverIDCardFrontCompletionListener.Failure += (w, r) =>
                {
                    // Failure leaves driverIdCardFrontImagSaved false, so RegisterDriver keeps
                    // skipping the write while this photo stays pending.
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_id_front_upl_fail), Snackbar.LengthShort).Show();
                };

                driverIDCardFrontDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverIdCardFrontImagSaved = true;
                        CurrentDriverModel.DriverIDCardFrontUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_id_front_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the ID card back under images/DriverIdCardBack. It reuses the guid from
        /// DriverIDCardBackUrl when present and sets driverIdCardBackImagSaved on a stored URL.
        /// </summary>
        public void UploadDriverIDCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverIDCardBackUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.DriverIDCardBackUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/DriverIdCardBack/" + guid);

                driverIDCardBackCompletionListener = new TaskCompletionListeners();
                driverIDCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(driverIDCardBackCompletionListener)
                    .AddOnSuccessListener(driverIDCardBackCompletionListener);

                driverIDCardBackCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverIDCardBackDownLoadUrlListener);
                    }
                };

                driverIDCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_id_back_upl_fail), Snackbar.LengthShort).Show();
                };

                driverIDCardBackDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverIdCardBackImagSaved = true;
                        CurrentDriverModel.DriverIDCardBackUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_id_back_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the license front under images/DriverLicenseCardFront. The guid comes from
        /// DriverLicenseCardFrontUrl when set, and driverLicenseCardFrontImagSaved is set on a
        /// stored URL.
        /// </summary>
        public void UploadDriverLicenseCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardFrontUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.DriverLicenseCardFrontUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/DriverLicenseCardFront/" + guid);

                driverLicenseCardFrontCompletionListener = new TaskCompletionListeners();
                driverLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(driverLicenseCardFrontCompletionListener)
                    .AddOnSuccessListener(driverLicenseCardFrontCompletionListener);


                driverLicenseCardFrontCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseCardFrontDownLoadUrlListener);
                    }
                };

                driverLicenseCardFrontCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_lic_front_upl_fail), Snackbar.LengthShort).Show();
                };

                driverLicenseCardFrontDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverLicenseCardFrontImagSaved = true;
                        CurrentDriverModel.DriverLicenseCardFrontUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_lic_front_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the license back under images/DriverLicenseCardBack. The guid comes from
        /// DriverLicenseCardBackUrl when set, and driverLicenseCardBackImagSaved is set on a stored
        /// URL.
        /// </summary>
        public void UploadDriverLicenseCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardBackUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.DriverLicenseCardBackUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/DriverLicenseCardBack/" + guid);

                driverLicenseCardBackCompletionListener = new TaskCompletionListeners();
                driverLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(driverLicenseCardBackCompletionListener)
                    .AddOnSuccessListener(driverLicenseCardBackCompletionListener);


                driverLicenseCardBackCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseCardBackDownLoadUrlListener);
                    }
                };

                driverLicenseCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_lic_back_upl_fail), Snackbar.LengthShort).Show();
                };

                driverLicenseCardBackDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        driverLicenseCardBackImagSaved = true;
                        CurrentDriverModel.DriverLicenseCardBackUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_lic_back_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the car license front under images/CarLicenseCardFront. The guid comes
        /// from CarLicenseCardFrontUrl when set, and carLicenseCardFrontImagSaved is set on a
        /// stored URL.
        /// </summary>
        public void UploadCarLicenseCardFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardFrontUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.CarLicenseCardFrontUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/CarLicenseCardFront/" + guid);

                carLicenseCardFrontCompletionListener = new TaskCompletionListeners();
                carLicenseCardFrontDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(carLicenseCardFrontCompletionListener)
                    .AddOnSuccessListener(carLicenseCardFrontCompletionListener);


                carLicenseCardFrontCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseCardFrontDownLoadUrlListener);
                    }
                };

                carLicenseCardFrontCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_lic_front_upl_fail), Snackbar.LengthShort).Show();
                };

                carLicenseCardFrontDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carLicenseCardFrontImagSaved = true;
                        CurrentDriverModel.CarLicenseCardFrontUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_lic_front_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the car license back under images/CarLicenseCardBack. The guid comes from
        /// CarLicenseCardBackUrl when set, and carLicenseCardBackImagSaved is set on a stored URL.
        /// </summary>
        public void UploadCarLicenseCardBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardBackUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.CarLicenseCardBackUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/CarLicenseCardBack/" + guid);

                carLicenseCardBackCompletionListener = new TaskCompletionListeners();
                carLicenseCardBackDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(carLicenseCardBackCompletionListener)
                    .AddOnSuccessListener(carLicenseCardBackCompletionListener);


                carLicenseCardBackCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carLicenseCardBackDownLoadUrlListener);
                    }
                };

                carLicenseCardBackCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_lic_back_upl_fail), Snackbar.LengthShort).Show();
                };

                carLicenseCardBackDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carLicenseCardBackImagSaved = true;
                        CurrentDriverModel.CarLicenseCardBackUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_lic_back_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow for the car photo under images/CarImage. The guid comes from CarUrl when set,
        /// and carImageSaved is set on a stored URL.
        /// </summary>
        public void UploadCarImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string guid = Guid.NewGuid().ToString();
                if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarUrl))
                {
                    guid = GetImageGuid(CurrentDriverModel.CarUrl);
                }
                Firebase.Storage.StorageReference mStorage = storageRef.Child(mAuth.CurrentUser.Uid);
                Firebase.Storage.StorageReference imageRef = mStorage.Child("images/CarImage/" + guid);

                carImageCompletionListener = new TaskCompletionListeners();
                carImageDownLoadUrlListener = new TaskCompletionListeners();
                imageRef.PutFile(filePath)
                    .AddOnFailureListener(carImageCompletionListener)
                    .AddOnSuccessListener(carImageCompletionListener);

                carImageCompletionListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners)
                    {
                        imageRef.GetDownloadUrl().AddOnSuccessListener(carImageDownLoadUrlListener);
                    }
                };

                carImageCompletionListener.Failure += (w, r) =>
                {
                    Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_imag_upl_fail), Snackbar.LengthShort).Show();
                };

                carImageDownLoadUrlListener.Successful += (o, g) =>
                {
                    if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                    {
                        carImageSaved = true;
                        CurrentDriverModel.CarUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                        Snackbar.Make(rootView, Resources.GetString(Resource.String.txt_car_imag_saved), Snackbar.LengthShort).Show();
                        RegisterDriver();
                    }
                };
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns the last path segment of a storage download URL for reuse as an object name. It
        /// drops everything after the first '?', splits the rest on "%2F", the percent-encoded '/',
        /// and takes the last piece. For a%2Fimages%2FCarImage%2Fabc?alt=media the pieces are a,
        /// images, CarImage and abc, so abc is returned.
        /// </summary>
        public string GetImageGuid(string downloadUrl)
        {
            string imgGuid = null;

            try
            {
                // A fresh GUID is assigned first, so it is what gets returned when the splits find
                // nothing or throw, as they do on a null argument.
                imgGuid = System.Guid.NewGuid().ToString();
                // With RemoveEmptyEntries, a string starting with '?' makes parts[0] the query
                // itself, and a string made only of '?' gives an empty array, which keeps the
                // fresh GUID. A string with no '?' is kept whole.
                string[] parts = downloadUrl.Split('?', StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Length > 0)
                {
                    // This uses the string overload, so it splits on the three-character sequence
                    // "%2F" only. A path written with literal '/' characters is not split at them
                    // and comes back as a single piece.
                    var urlParts = parts[0].Split("%2F", StringSplitOptions.RemoveEmptyEntries);

                    if (urlParts != null && urlParts.Length > 0)
                    {
                        imgGuid = urlParts[urlParts.Length - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "GetImageGuid");
                }
                Crashes.TrackError(ex, errorProperties);
            }

            return imgGuid;
        }

        #endregion
    }
}
