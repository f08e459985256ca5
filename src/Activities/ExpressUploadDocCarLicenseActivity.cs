/*
 * Lets a signed-in driver pick front and back photos of a car license, preview them and save them
 * to the driver record as base64 text. OnCreate binds the views, gets the Firebase handles and
 * listens on the driver's record; when a snapshot arrives, DriverEventListener_DataChange rebuilds
 * CurrentDriverModel and SetUIFromModel decodes any stored images into the previews. Picking an
 * image opens a system chooser with one request code per side, and OnActivityResult decodes the
 * returned URI, shows it and keeps its base64 text, URI and a picked flag. Submit checks
 * connectivity and calls SaveDriverInfo, which copies the picked sides into the model, sends it
 * through UpdateCarLicense and shows a dialog that leads back to ExpressUploadDocumentActivity.
 * The storage upload methods push a picked file to Firebase Storage, fetch its download URL and
 * then run the same save path. Most caught failures are shown in an alert and reported to App
 * Center Crashes with the shared errorProperties.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Crashes;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// NoHistory is false, so this activity stays on the back stack until
    /// StartUploadDocumentActivity finishes it.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", MainLauncher = false, NoHistory = false, Theme = "@style/ExpressTheme")]
    public class ExpressUploadDocCarLicenseActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// The {0} slot takes an exception message; a message "boom" gives text ending in
        /// "detail:boom".
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        /// <summary>
        /// Read from resources in OnCreate; an error raised before that read is shown with a null
        /// title.
        /// </summary>
        string errorTitle;

        //UI ELEMENTS
        ImageView imgUploadDocCarLicenseNavigationBackBtn;
        /// <summary>
        /// Both previews are clickable as well and open the same chooser as their buttons.
        /// </summary>
        ImageView imgUploadDocCarLicenseFront;
        ImageView imgUploadDocCarLicenseBack;
        Button uploadDocCarLicenseFrontBtn;
        Button uploadDocCarLicenseBackBtn;
        Button uploadDocCarLicenseSubmit;
        LinearLayout layoutUploadDocCarLicenseRootView;

        //FIREBASE INSTANCES
        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;

        //MODEL
        DriverModel CurrentDriverModel;

        //EVENT LISTENERS
        DriverDetailEventListener driverEventListener;

        //IMAGE UPLOAD VARIABLE DECLARATION
        private const int CARLICENSEFRONT_IMAGE_REQUSET = 2004;
        /// <summary>
        /// Each chooser launch carries one of these codes, so OnActivityResult can tell which side
        /// the picked image belongs to.
        /// </summary>
        private const int CARLICENSEBACK_IMAGE_REQUSET = 2005;

        /// <summary>
        /// URIs handed back by the chooser, kept for the storage upload methods through
        /// UploadImagesToStorage.
        /// </summary>
        Android.Net.Uri carLicenseFrontFilePath;
        Android.Net.Uri carLicenseBackFilePath;

        /// <summary>
        /// The "Uploaded" flags turn true once a picked image decodes into a bitmap;
        /// SaveDriverInfoToDB checks them before writing a side.
        /// </summary>
        bool carLicenseFrontFileUploaded = false;
        /// <summary>
        /// The "Saved" flags turn true only after storage returns a download URL for that side.
        /// </summary>
        bool carLicenseFrontFileSaved = false;

        bool carLicenseBackFileUploaded = false;
        bool carLicenseBackFileSaved = false;

        /// <summary>
        /// Filled from the download-URL task; SaveDriverInfoToDB writes the base64 text, not these
        /// URLs.
        /// </summary>
        string carLicenseFrontFileDownloadUrl;
        string carLicenseBackFileDownloadUrl;

        /// <summary>
        /// Base64 text of the picked bitmap, made in OnActivityResult; this is the value stored in
        /// the model's car license fields.
        /// </summary>
        string carLicenseFrontFileBase64;
        string carLicenseBackFileBase64;

        /// <summary>
        /// Each side has one listener for the PutFile task and one for the GetDownloadUrl task;
        /// they are created once per activity instance.
        /// </summary>
        TaskCompletionListeners frontImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners frontImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners backImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners backImageDownLoadUrlListener = new TaskCompletionListeners();

        /// <summary>
        /// These properties are shared by every handler. Each failure sets MethodName to the
        /// method it happened in.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>(); //Empty dictionary of strings for error properties

        //PROGRESS DIALOGUE
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        /// <summary>
        /// Holds the open progress dialog between ShowProgressDialogue and CloseProgressDialogue,
        /// which tests the builder field for null.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog alertDialog;

        /// <summary>
        /// The order matters: the layout must be set before ConnectUIControl can find views, and
        /// InitializeFirebase must set currentUser before InitDriverEventListener reads it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {

            try
            {
                base.OnCreate(savedInstanceState);
                //SET ERROR PROPERTIES
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    // The ContainsKey guard keeps Add from throwing on a duplicate key if the
                    // dictionary already holds ClassName.
                    errorProperties.Add("ClassName", "ExpressUploadDocCarLicenseActivity");
                }

                // Read before any view is bound, so later alerts raised in this method have a
                // title.
                errorTitle = Resources.GetString(Resource.String.app_error_title);

                SetContentView(Resource.Layout.layout_upload_doc_party_car_license);
                ConnectUIControl();
                InitializeFirebase();
                // With no connection this shows an alert and returns, so no snapshot arrives and
                // the previews stay empty.
                InitDriverEventListener();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    // Indexer assignment overwrites MethodName, so repeated failures never throw
                    // on a duplicate key.
                    errorProperties["MethodName"] = "OnCreate";
                }

                Crashes.TrackError(ex, errorProperties);
            }

        }

        /// <summary>
        /// Both image views and both buttons route to ChooseImage with their side's request code. A
        /// missing id yields null, and its Click subscription throws into the catch below, leaving
        /// the remaining views unbound.
        /// </summary>
        void ConnectUIControl()
        {
            try
            {
                layoutUploadDocCarLicenseRootView = (LinearLayout)FindViewById(Resource.Id.layoutUploadDocCarLicenseRootView);

                imgUploadDocCarLicenseNavigationBackBtn = (ImageView)FindViewById(Resource.Id.imgUploadDocCarLicenseNavigationBackBtn);
                imgUploadDocCarLicenseNavigationBackBtn.Click += ImgUploadDocCarLicenseNavigationBackBtn_Click;

                imgUploadDocCarLicenseFront = (ImageView)FindViewById(Resource.Id.imgUploadDocCarLicenseFront);
                imgUploadDocCarLicenseFront.Click += ImgUploadDocCarLicenseFront_Click;

                imgUploadDocCarLicenseBack = (ImageView)FindViewById(Resource.Id.imgUploadDocCarLicenseBack);
                imgUploadDocCarLicenseBack.Click += ImgUploadDocCarLicenseBack_Click;

                uploadDocCarLicenseFrontBtn = (Button)FindViewById(Resource.Id.uploadDocCarLicenseFrontBtn);
                uploadDocCarLicenseFrontBtn.Click += UploadDocCarLicenseFrontBtn_Click;

                uploadDocCarLicenseBackBtn = (Button)FindViewById(Resource.Id.uploadDocCarLicenseBackBtn);
                uploadDocCarLicenseBackBtn.Click += UploadDocCarLicenseBackBtn_Click;

                uploadDocCarLicenseSubmit = (Button)FindViewById(Resource.Id.uploadDocCarLicenseSubmit);
                uploadDocCarLicenseSubmit.Click += UploadDocCarLicenseSubmit_Click;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ConnectUIControl";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        void InitializeFirebase()
        {

            try
            {
                //Initialize 
                firebaseDatabase = AppDataHelper.GetDatabase();

                firebaseAuth = FirebaseAuth.Instance;
                // Read once here; it is null when nobody is signed in, which makes
                // InitDriverEventListener skip the listener.
                currentUser = firebaseAuth.CurrentUser;

                storage = FirebaseStorage.Instance;
                // Every upload path is built under this reference with Child.
                storageRef = storage.GetReferenceFromUrl("gs://YOUR_FIREBASE_BUCKET.appspot.com");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // Null properties mean these reports carry no ClassName or MethodName.
                Crashes.TrackError(ex, null);
            }

        }

        /// <summary>
        /// Has no try block of its own; an exception here reaches the catch in OnCreate.
        /// </summary>
        void InitDriverEventListener()
        {
            //Check internet connection

            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.app_error_title), Resources.GetString(Resource.String.app_error_noInternet));
                return;
            }

            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                // The listener is keyed by the user's uid and raises DataChange or Cancelled,
                // handled below.
                driverEventListener.Create(currentUser.Uid, false);
            }
        }

        /// <summary>
        /// The car license fields hold base64 image text, as SaveDriverInfoToDB writes them, so
        /// each non-empty side is decoded and shown; a null bitmap leaves the current preview as it
        /// was.
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {

                //Load existing car license card if available from firebase
                if (!string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardFrontUrl))
                {
                    Bitmap bitMap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.CarLicenseCardFrontUrl);

                    if (bitMap != null)
                    {
                        imgUploadDocCarLicenseFront.SetImageBitmap(bitMap);
                    }

                }

                if (!string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardBackUrl))
                {
                    Bitmap bitMap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.CarLicenseCardBackUrl);

                    if (bitMap != null)
                    {
                        imgUploadDocCarLicenseBack.SetImageBitmap(bitMap);
                    }

                }

            }
        }

        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener driverEventListener = (DriverDetailEventListener)sender;
                // Error may be null, and the null-conditional then gives a null detail, which
                // string.Format renders as empty.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverEventListener.Error?.Message));
            }
        }

        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {

                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener driverEventListener = (DriverDetailEventListener)sender;

                    // A null Value means no record at that uid, and HasChildren needs at least one
                    // field, so an empty record leaves CurrentDriverModel unchanged.
                    if (driverEventListener.Snapshot.Value != null && driverEventListener.Snapshot.HasChildren)
                    {
                        DataSnapshot snapshot = driverEventListener.Snapshot;

                        // Each change replaces the model; a snapshot that arrives after a pick
                        // redraws that preview from the stored image, while the picked base64
                        // stays in its field for saving.
                        this.CurrentDriverModel = new DriverModel(snapshot);

                        SetUIFromModel();
                    }
                }

            }
            catch (Exception ex)
            {

                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "DriverEventListener_DataChange";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        void ChooseImage(int requestId)
        {
            try
            {
                string strSelectPicture = Resources.GetString(Resource.String.upload_select_picture_title);

                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, strSelectPicture), requestId);


            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }

        }

        /// <summary>
        /// A cancelled chooser or missing data matches neither branch, so the earlier pick for that
        /// side stays in place.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap bitmap = null;

            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // All four conditions must hold; only Result.Ok with a URI counts as a pick.
                if (requestCode == CARLICENSEFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    carLicenseFrontFilePath = data.Data;
                    // GetBitmap reports an IOException and returns null, so a failed decode leaves
                    // the flag and base64 as they were, though the URI field is already replaced.
                    bitmap = GetBitmap(carLicenseFrontFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgUploadDocCarLicenseFront.SetImageBitmap(bitmap);
                        carLicenseFrontFileUploaded = true;
                        // Encoding now means saving needs no second decode from the URI.
                        carLicenseFrontFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }

                }
                else if (requestCode == CARLICENSEBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    // The back branch mirrors the front one with the back fields and view.
                    carLicenseBackFilePath = data.Data;
                    bitmap = GetBitmap(carLicenseBackFilePath, requestCode);
                    if (bitmap != null)
                    {
                        imgUploadDocCarLicenseBack.SetImageBitmap(bitmap);
                        carLicenseBackFileUploaded = true;
                        carLicenseBackFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
                    }
                }


            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnActivityResult";
                }

                Crashes.TrackError(ex, errorProperties);
            }



        }

        /// <summary>
        /// Picks a decoder by API level; requestCode is used only in the error report.
        /// </summary>
        Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitmap = null;
            try
            {
                // ImageDecoder exists from API 29 (Q); older devices use
                // MediaStore.Images.Media.GetBitmap.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    //Version 29 or greater
                    bitmap = ImageDecoder.DecodeBitmap(ImageDecoder.CreateSource(ContentResolver, imagePath));
                }
                else
                {
                    bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, imagePath);
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught here; other exceptions reach the catch in
                // OnActivityResult.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    // The key is named resultCode but holds the request code; since the dictionary
                    // is shared, it stays on later reports from other methods.
                    errorProperties["resultCode"] = requestCode.ToString();
                }

                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "GetBitmap";
                }

                Crashes.TrackError(ex, errorProperties);
            }

            // Null when decoding failed.
            return bitmap;
        }

        /// <summary>
        /// Runs two asynchronous steps: PutFile stores the file, its success asks for the download
        /// URL, and the URL's success marks the side saved, shows a snackbar and calls
        /// SaveDriverInfo. A failed PutFile closes the progress dialog and shows a failure snackbar
        /// instead.
        /// </summary>
        public void UploadCarLicenseFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string currentFirebaseUserUID = string.Empty;
                string existingImageUrl = null;

                // Needs a signed-in user: CurrentUser is read before the Uid check, so a null user
                // ends in the catch below.
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {

                    // The existing front value, or null when there is no model or the field is
                    // empty, is what GetImageUID receives.
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardFrontUrl))
                    {
                        existingImageUrl = CurrentDriverModel.CarLicenseCardFrontUrl;
                    }

                    currentFirebaseUserUID = firebaseAuth.CurrentUser.Uid;
                    StorageReference folderRef = storageRef.Child(currentFirebaseUserUID);
                    string imageUID = UtilityHelper.GetImageUID(existingImageUrl);
                    // The object path is <uid>/images/CarLicenseFrontImage/<imageUID>, inside the
                    // bucket set in InitializeFirebase.
                    StorageReference imageRef = folderRef.Child("images/CarLicenseFrontImage/" + imageUID);

                    // Closed by the failure handler, the URL success handler or the catch block.
                    ShowProgressDialogue();

                    //Upload logic
                    imageRef.PutFile(filePath)
                       .AddOnFailureListener(frontImageCompletionListener)
                       .AddOnSuccessListener(frontImageCompletionListener);

                    // The handlers are attached after PutFile starts; Firebase tasks call their
                    // listeners on the main thread, which is busy until this method returns.
                    frontImageCompletionListener.Successful += (object o, EventArgs e) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            // The download URL is asked for only once the file is stored.
                            imageRef.GetDownloadUrl().AddOnSuccessListener(frontImageDownLoadUrlListener);
                        }
                    };

                    // On upload failure no save happens; the dialog closes and a short snackbar
                    // reports it.
                    frontImageCompletionListener.Failure += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();

                        Snackbar.Make(layoutUploadDocCarLicenseRootView, Resources.GetString(Resource.String.upload_driver_license_front_failure), Snackbar.LengthShort).Show();
                    };

                    frontImageDownLoadUrlListener.Successful += (object o, EventArgs e) =>
                    {
                        // The dialog is closed before the result check, so a null result still
                        // ends the progress display without saving.
                        CloseProgressDialogue();

                        //You can start using this to store in databse
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carLicenseFrontFileSaved = true;
                            // Convert.ToString turns the returned result object into the URL text.
                            carLicenseFrontFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(layoutUploadDocCarLicenseRootView, Resources.GetString(Resource.String.upload_driver_license_front_success), Snackbar.LengthShort).Show();

                            // SaveDriverInfo writes the base64 sides into the model, not this URL.
                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                // CloseProgressDialogue does nothing when no dialog is open, so this call also
                // covers failures before the dialog appears.
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

        /// <summary>
        /// Mirrors the front upload with the back listeners, strings and fields.
        /// </summary>
        public void UploadCarLicenseBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string currentFirebaseUserUID = string.Empty;
                string existingImageUrl = null;

                string imageUID = string.Empty;

                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarLicenseCardBackUrl))
                    {
                        existingImageUrl = CurrentDriverModel.CarLicenseCardBackUrl;
                    }

                    imageUID = UtilityHelper.GetImageUID(existingImageUrl);

                    currentFirebaseUserUID = firebaseAuth.CurrentUser.Uid;
                    StorageReference folderRef = storageRef.Child(currentFirebaseUserUID);
                    // The same path layout as the front image, under CarLicenseBackImage. The file
                    // name comes from the existing back URL, or from null when there is none.
                    StorageReference imageRef = folderRef.Child("images/CarLicenseBackImage/" + imageUID);

                    ShowProgressDialogue();
                    //Upload logic
                    imageRef.PutFile(filePath)
                       .AddOnFailureListener(backImageCompletionListener)
                       .AddOnSuccessListener(backImageCompletionListener);

                    backImageCompletionListener.Successful += (object o, EventArgs e) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(backImageDownLoadUrlListener);

                        }
                    };

                    backImageCompletionListener.Failure += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocCarLicenseRootView, Resources.GetString(Resource.String.upload_driver_license_back_failure), Snackbar.LengthShort).Show();
                    };

                    backImageDownLoadUrlListener.Successful += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();

                        //You can start using this to store in databse
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            carLicenseBackFileSaved = true;
                            carLicenseBackFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(layoutUploadDocCarLicenseRootView, Resources.GetString(Resource.String.upload_driver_license_back_success), Snackbar.LengthShort).Show();

                            SaveDriverInfo();
                        }
                    };
                }


            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex, null);
            }
        }

        /// <summary>
        /// Closes any progress dialog before saving, so a save reached from an upload callback
        /// never leaves it open.
        /// </summary>
        void SaveDriverInfo()
        {
            try
            {
                CloseProgressDialogue();
                SaveDriverInfoToDB();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SaveDriverInfo";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        void SaveDriverInfoToDB()
        {

            // Needs a signed-in user, as the upload methods do; nothing is written without one.
            try
            {

                // CurrentDriverModel is set by DriverEventListener_DataChange. If the snapshot
                // has not arrived, or had no children, a model with just the uid carries the
                // picked images; the update writes only the non-empty sides.
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel == null)
                    {
                        CurrentDriverModel = new DriverModel() { UID = firebaseAuth.CurrentUser.Uid };
                    }

                    // A side is overwritten only when a pick decoded; with only the front picked,
                    // the front gets the new base64 and the back keeps its snapshot value.
                    if (carLicenseFrontFileUploaded && !string.IsNullOrEmpty(carLicenseFrontFileBase64))
                    {
                        CurrentDriverModel.CarLicenseCardFrontUrl = carLicenseFrontFileBase64;
                    }

                    if (carLicenseBackFileUploaded && !string.IsNullOrEmpty(carLicenseBackFileBase64))
                    {
                        CurrentDriverModel.CarLicenseCardBackUrl = carLicenseBackFileBase64;
                    }

                    //Call firebase to save the current info
                    if (driverEventListener == null)
                    {
                        // When no listener was made at start (no connection or no user), a bare
                        // listener is created just for the update call.
                        driverEventListener = new DriverDetailEventListener();
                    }

                    // The whole model is passed in; the confirmation dialog is shown as soon as
                    // this call returns.
                    driverEventListener.UpdateCarLicense(CurrentDriverModel);

                    ShowUpdateConfirmationDialog();
                }


            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SaveDriverInfoToDB";
                }

                Crashes.TrackError(ex, errorProperties);
            }

        }

        /// <summary>
        /// Uses the platform AlertDialog with one button, which returns to
        /// ExpressUploadDocumentActivity and finishes this activity.
        /// </summary>
        void ShowUpdateConfirmationDialog()
        {
            // These lookups sit outside the try, so a failure here reaches the caller's catch in
            // SaveDriverInfoToDB.
            String neutralButtonText = this.Resources.GetString(Resource.String.app_general_neutralBtnText);
            String conDialogTitle = this.Resources.GetString(Resource.String.app_confirmation_title);
            String conDialogBody = this.Resources.GetString(Resource.String.upload_doc_success);

            try
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(conDialogTitle);
                alert.SetMessage(conDialogBody);
                // The builder is cancelable by default, so dismissing the dialog without the
                // button keeps the user on this screen.
                alert.SetNegativeButton(neutralButtonText, (senderAlert, args) =>
                {
                    StartUploadDocumentActivity();
                    alert.Dispose();
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (Exception ex)
            {

                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowUpdateConfirmationDialog";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Saves the picked base64 sides straight to the record; no storage upload runs on this
        /// path.
        /// </summary>
        void UploadDocCarLicenseSubmit_Click(object sender, EventArgs e)
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.app_error_title), Resources.GetString(Resource.String.app_error_noInternet));
                return;
            }
            SaveDriverInfo();
        }

        /// <summary>
        /// Each side is sent only when it was picked and its URI is kept; both uploads can be in
        /// flight at once, each with its own listener pair.
        /// </summary>
        void UploadImagesToStorage()
        {
            try
            {
                if (carLicenseFrontFileUploaded && carLicenseFrontFilePath != null)
                {
                    UploadCarLicenseFrontImageToStore(carLicenseFrontFilePath);
                }

                if (carLicenseBackFileUploaded && carLicenseBackFilePath != null)
                {
                    UploadCarLicenseBackImageToStore(carLicenseBackFilePath);
                }
            }
            catch (Exception ex)
            {
                // Uses a literal title rather than errorTitle.
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "uploadImagesToStorage";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// The four picker handlers map onto two request codes: button and preview of the same side
        /// behave alike.
        /// </summary>
        void UploadDocCarLicenseBackBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEBACK_IMAGE_REQUSET);
        }

        void UploadDocCarLicenseFrontBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEFRONT_IMAGE_REQUSET);
        }

        void ImgUploadDocCarLicenseBack_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEBACK_IMAGE_REQUSET);
        }

        void ImgUploadDocCarLicenseFront_Click(object sender, EventArgs e)
        {
            ChooseImage(CARLICENSEFRONT_IMAGE_REQUSET);
        }       

        /// <summary>
        /// The back arrow opens ExpressUploadDocumentActivity instead of popping the stack.
        /// </summary>
        private void ImgUploadDocCarLicenseNavigationBackBtn_Click(object sender, EventArgs e)
        {
            StartUploadDocumentActivity();
        }

        void StartUploadDocumentActivity()
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            // Finishing after the start means Back from the document list does not return here.
            this.Finish();
        }

        /// <summary>
        /// Builds an AppCompat alert with one dismiss button; its catch only reports, so a failure
        /// while showing an error does not call ShowError again.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                String neutralButtonText = this.Resources.GetString(Resource.String.app_general_neutralBtnText);

                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(neutralButtonText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                alert.Show();
            }
            catch (Exception ex)
            {

                //ERROR PROPERTIES
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.layout_progress);
            // Not cancelable, so Back or an outside touch cannot close it; only
            // CloseProgressDialogue does.
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// Clears both references, so a second call does nothing.
        /// </summary>
        void CloseProgressDialogue()
        {
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
    }
}
