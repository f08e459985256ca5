/*
 * Lets a signed-in driver pick photos of the front and back of a driver license, preview them, and
 * save them as Base64 text on the driver's database record. OnCreate binds the views, gets the
 * Firebase handles and subscribes to the driver record, whose changes rebuild CurrentDriverModel
 * and redraw the previews. Each picker button or image calls ChooseImage with a side-specific
 * request code, and OnActivityResult decodes the chosen image, shows it and keeps its Base64 form
 * in fields. Submit checks connectivity, then SaveDriverInfo copies the pending Base64 strings
 * into the model, calls UpdateDriverLicense and shows a dialog that returns to
 * ExpressUploadDocumentActivity. The two public storage-upload methods chain a file upload, a
 * download-URL lookup and the same save, sharing the progress dialog and the listener fields.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Provider;
using Firebase.Storage;
using Firebase.Auth;
using Firebase.Database;
using Android.Net;
using System.IO;
using Xamarin.Essentials;
using ExpressDriver.DataModels;
using Android.Content.Res;
using Android.Locations;
using Android.Content.PM;
using Google.Android.Material.Snackbar;
using ExpressDriver.Helpers;
using System.Net.Sockets;



using Java.Util;
using ExpressDriver.EventListeners;
using Microsoft.AppCenter.Crashes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// NoHistory is false, so this activity stays on the back stack until
    /// StartUploadDocumentActivity calls Finish.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", MainLauncher = false, NoHistory = false, Theme = "@style/ExpressTheme")]
    public class ExpressUploadDocDriverLicenseActivity : AppCompatActivity
    {
        #region Controls

        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Extra properties sent with Crashes.TrackError reports. The catch blocks overwrite keys
        /// in this one instance rather than building a new dictionary for each report.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// Set in OnCreate after base.OnCreate. Until then it is null, so an error raised earlier
        /// is shown with no title.
        /// </summary>
        string errorTitle;

        ImageView imgUploadDocDriverLicenseBackBtn;
        ImageView imgUploadDocDriverLicenseFront;
        ImageView imgUploadDocDriverLicenseBack;

        Button uploadDocDriverLicenseFrontBtn, uploadDocDriverLicenseBackBtn, uploadDocDriverLicenseSubmit;

        LinearLayout layoutUploadDocDriverLicenseRootView;

        #endregion Controls

        #region Firebase components

        FirebaseStorage storage;

        StorageReference storageRef;

        FirebaseAuth firebaseAuth;

        FirebaseDatabase firebaseDatabase;

        FirebaseUser currentUser;

        #endregion Firebase components

        #region Models

        /// <summary>
        /// Holds the record decoded from the latest non-empty snapshot, or a model holding only the
        /// uid that SaveDriverInfoToDB creates when no snapshot has arrived. Its
        /// DriverLicenseCard*Url fields hold Base64 image text, because SetUIFromModel decodes them
        /// as Base64 and SaveDriverInfoToDB writes Base64 into them.
        /// </summary>
        private DriverModel CurrentDriverModel;

        #endregion Models

        #region Initializing an Event Listeners

        DriverDetailEventListener driverEventListener;

        /// <summary>
        /// The file-upload listener of each side fires Successful or Failure. Its download-URL
        /// listener carries the resolved URL in successResult.
        /// </summary>
        TaskCompletionListeners driverLicenseFrontImageCompletionListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseFrontImageDownLoadUrlListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseBackImageCompletionListener = new TaskCompletionListeners();

        TaskCompletionListeners driverLicenseBackImageDownLoadUrlListener = new TaskCompletionListeners();

        #endregion Initializing an Event Listeners

        #region Constants
        
        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult compares them to decide
        /// which side of the license a picked image belongs to.
        /// </summary>
        private const int DRIVERLICENSEFRONT_IMAGE_REQUSET = 2004;
        private const int DRIVERLICENSEBACK_IMAGE_REQUSET = 2005;

        #endregion Constants

        #region Properties

        /// <summary>
        /// Content URIs returned by the picker. Only the upload-to-storage methods read them as a
        /// file source.
        /// </summary>
        private Android.Net.Uri driverLicenseFrontFilePath;

        private Android.Net.Uri driverLicenseBackFilePath;

        /// <summary>
        /// Set to true once an image for this side has been picked and decoded on the device. It
        /// does not mean a storage upload happened. SaveDriverInfoToDB replaces the stored front
        /// image only when this flag is set.
        /// </summary>
        private bool driverLicenseFrontFileUploaded = false;

        /// <summary>
        /// Set to true only after the storage upload and the download-URL lookup both succeed.
        /// </summary>
        private bool driverLicenseFrontFileSaved = false;

        private bool driverLicenseBackFileUploaded = false;

        private bool driverLicenseBackFileSaved = false;

        private string driverLicenseFrontFileDownloadUrl;

        private string driverLicenseBackFileDownloadUrl;

        /// <summary>
        /// Base64 form of the bitmap picked most recently. It is what SaveDriverInfoToDB writes to
        /// the record, so picking again before submitting replaces the pending value.
        /// </summary>
        private string driverLicenseFrontFileBase64;

        private string driverLicenseBackFileBase64;


        #endregion
        /// <summary>
        /// The progress dialog builder and the dialog it shows. ShowProgressDialogue sets both and
        /// CloseProgressDialogue clears both, and the null check there relies on that pairing.
        /// </summary>
        AlertDialog.Builder alert;

        AlertDialog alertDialog;

        /// <summary>
        /// Any exception in setup is caught and reported, so the activity can stay open with some
        /// views unbound or with no listener.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Dictionary.Add throws on a duplicate key, hence the ContainsKey guard. The
                // handlers set MethodName by index, so each report names the method that failed.
                if (errorProperties != null && !(errorProperties.ContainsKey("ClassName")))
                    errorProperties.Add("ClassName", "ExpressUploadDocDriverLicenseActivity");
                errorTitle = Resources.GetString(Resource.String.dialog_error_title);

                // Create your application here
                SetContentView(Resource.Layout.activity_upload_doc_driver_license);

                // The order matters: the views must be bound before the listener can redraw them,
                // and Firebase must be initialised before InitDriverEventListener reads
                // currentUser.
                ConnectUIControl();
                InitializeFirebase();
                InitDriverEventListener();

            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "OnCreate";
                Crashes.TrackError(e, errorProperties);
            }
        }
        #region Methods

        #region Ui Methods

        /// <summary>
        /// A failed lookup or cast stops the binding at that point. Views after it stay null and
        /// their click handlers are never attached.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                layoutUploadDocDriverLicenseRootView = (LinearLayout)FindViewById(Resource.Id.layoutUploadDocDriverLicenseRootView);


                imgUploadDocDriverLicenseBackBtn = (ImageView)FindViewById(Resource.Id.imgUploadDocDriverLicenseBackBtn);
                imgUploadDocDriverLicenseBackBtn.Click += ImgUploadDocDriverLicenseBackBtn_Click;


                imgUploadDocDriverLicenseFront = (ImageView)FindViewById(Resource.Id.imgUploadDocDriverLicenseFront);
                imgUploadDocDriverLicenseFront.Click += ImgUploadDocDriverLicenseFront_Click;
                imgUploadDocDriverLicenseBack = (ImageView)FindViewById(Resource.Id.imgUploadDocDriverLicenseBack);
                imgUploadDocDriverLicenseBack.Click += ImgUploadDocDriverLicenseBack_Click;

                uploadDocDriverLicenseFrontBtn = (Button)FindViewById(Resource.Id.uploadDocDriverLicenseFrontBtn);
                uploadDocDriverLicenseFrontBtn.Click += UploadDocDriverLicenseFrontBtn_Click;
                uploadDocDriverLicenseBackBtn = (Button)FindViewById(Resource.Id.uploadDocDriverLicenseBackBtn);
                uploadDocDriverLicenseBackBtn.Click += UploadDocDriverLicenseBackBtn_Click;

                uploadDocDriverLicenseSubmit = (Button)FindViewById(Resource.Id.uploadDocDriverLicenseSubmit);
                uploadDocDriverLicenseSubmit.Click += UploadDocDriverLicenseSubmit_Click;

            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "ConnectUIControl";
                Crashes.TrackError(e, errorProperties);
            }
        }
        #endregion Ui Methods

        #region Firebase Methods

        /// <summary>
        /// currentUser is read once here. A user who signs in later is not picked up by
        /// InitDriverEventListener.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = Firebase.Auth.FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;

                storage = FirebaseStorage.Instance;
                storageRef = storage.GetReferenceFromUrl("gs://your-project-id.appspot.com");
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                Crashes.TrackError(e);
            }
        }

        #region Get Data methods
        /// <summary>
        /// When the device is offline, this shows an error and returns without subscribing, so no
        /// previews load. driverEventListener then stays null until SaveDriverInfoToDB creates a
        /// bare one.
        /// </summary>
        private void InitDriverEventListener()
        {
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.dialog_error_title), Resources.GetString(Resource.String.dialog_error_no_internet)); return;
            }
            // With no signed-in user nothing subscribes, and the screen starts with its default
            // images.
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                driverEventListener.Create(currentUser.Uid);
            }

        }

        /// <summary>
        /// Decodes each stored Base64 image and shows it. When a field is empty or fails to decode,
        /// that view keeps its current image. A data change that arrives after the user has picked
        /// an image replaces the preview, while the picked Base64 still waits in its field to be
        /// saved.
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {
                Bitmap bitmap = null;
                if (!string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardFrontUrl))
                {
                    bitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.DriverLicenseCardFrontUrl);
                    if (bitmap != null)
                        imgUploadDocDriverLicenseFront.SetImageBitmap(bitmap);
                }
                if (!string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardBackUrl))
                {
                    bitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.DriverLicenseCardBackUrl);
                    if (bitmap != null)
                        imgUploadDocDriverLicenseBack.SetImageBitmap(bitmap);
                }

            }

        }


        /// <summary>
        /// Error?.Message can be null, and string.Format then fills the template slot with an empty
        /// string.
        /// </summary>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener result = sender as DriverDetailEventListener;
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, result.Error?.Message));

            }

        }

        /// <summary>
        /// Runs for each change the listener reports. Every change builds a fresh DriverModel, so
        /// local edits to the previous model that were not saved are dropped.
        /// </summary>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener result = sender as DriverDetailEventListener;
                    // A missing or childless record is ignored, which leaves CurrentDriverModel as
                    // it was, possibly null.
                    if (result.Snapshot.Value != null && result.Snapshot.HasChildren)
                    {
                        DataSnapshot snapshot = result.Snapshot;
                        CurrentDriverModel = new DriverModel(snapshot);
                        SetUIFromModel();
                    }

                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "DriverEventListener_DataChange";
                Crashes.TrackError(ex, errorProperties);
            }
        }

        #endregion Get Data methods

        /// <summary>
        /// Opens the system chooser for any image type. The requestId comes back in
        /// OnActivityResult to tell the front picker from the back picker.
        /// </summary>
        private void ChooseImage(int requestId)
        {
            try
            {
                string dialogTitle = Resources.GetString(Resource.String.upload_document_select_image);
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, dialogTitle), requestId);
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// The two request codes are distinct, so at most one branch runs. A cancelled pick
        /// (resultCode not Ok) or a missing URI leaves the earlier selection and flags unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap _image = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (requestCode == DRIVERLICENSEFRONT_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseFrontFilePath = data.Data;
                    _image = GetBitmap(driverLicenseFrontFilePath, requestCode);
                    // GetBitmap returns null after an IOException, and then neither the preview,
                    // the flag nor the Base64 field changes.
                    if (_image != null)
                    {
                        imgUploadDocDriverLicenseFront.SetImageBitmap(_image);

                        driverLicenseFrontFileUploaded = true;

                        driverLicenseFrontFileBase64 = UtilityHelper.ConvertImageToBase64(_image);
                    }

                }

                if (requestCode == DRIVERLICENSEBACK_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {
                    driverLicenseBackFilePath = data.Data;
                    _image = GetBitmap(driverLicenseBackFilePath, requestCode);
                    if (_image != null)
                    {
                        imgUploadDocDriverLicenseBack.SetImageBitmap(_image);
                        driverLicenseBackFileUploaded = true;

                        driverLicenseBackFileBase64 = UtilityHelper.ConvertImageToBase64(_image);

                    }

                }

            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "OnActivityResult";
                Crashes.TrackError(e, errorProperties);
            }

        }
        /// <summary>
        /// Decodes the content URI into a full-size bitmap. An IOException is reported and gives
        /// null. Other exceptions propagate to OnActivityResult's catch. The requestCode is used
        /// only in the error report.
        /// </summary>
        private Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitmap = null;

            try
            {
                // On Android 10 (API 29, Q) and later it decodes through ImageDecoder. Older
                // versions fall back to MediaStore.Images.Media.GetBitmap.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    bitmap = ImageDecoder.DecodeBitmap(ImageDecoder.CreateSource(ContentResolver, imagePath));
                }
                else
                {
                    bitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, imagePath);
                }
            }
            catch (IOException e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                // These keys are set by each failure and stay in the shared dictionary for later
                // reports from this activity.
                if (errorProperties != null)
                    errorProperties["resultCode"] = requestCode.ToString();
                if (errorProperties != null)
                    errorProperties["MethodName"] = "GetBitmap";
                Crashes.TrackError(e, errorProperties);
            }

            return bitmap;
        }


        /// <summary>
        /// Uploads the file to &lt;uid&gt;/images/DriverLicenseFrontImage/&lt;id&gt; in storage. On
        /// success it resolves the download URL, marks the front side saved, stores the URL and
        /// calls SaveDriverInfo. It works only when firebaseAuth is set. The progress dialog stays
        /// up until a failure, the URL result or SaveDriverInfo closes it.
        /// </summary>
        public void UploadDriverLicenseFrontImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                String uid = string.Empty;
                string oldImageUrl = null;

                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardFrontUrl))
                    {
                        oldImageUrl = CurrentDriverModel.DriverLicenseCardFrontUrl;
                    }

                    uid = firebaseAuth.CurrentUser.Uid;
                    var userRef = storageRef.Child(uid);

                    // The id comes from the existing stored value, which is null when the model or
                    // its front field is empty.
                    var imageUID = UtilityHelper.GetImageUID(oldImageUrl);
                    var imageRef = userRef.Child("images/DriverLicenseFrontImage/" + imageUID);

                    ShowProgressDialogue();
                    // The completion listener field is registered for both outcomes. Its
                    // Successful or Failure event, subscribed below, decides the next step.
                    imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseFrontImageCompletionListener)
                            .AddOnSuccessListener(driverLicenseFrontImageCompletionListener);

                    // The download URL is requested only after the file upload succeeds, because
                    // the object does not exist before then.
                    driverLicenseFrontImageCompletionListener.Successful += (object o, EventArgs e) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseFrontImageDownLoadUrlListener);
                        }
                    };

                    driverLicenseFrontImageCompletionListener.Failure += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocDriverLicenseRootView, Resources.GetString(Resource.String.toast_id_front_image_fail), Snackbar.LengthShort).Show();
                    };

                    // The dialog is closed before checking successResult, so a null URL ends the
                    // flow quietly with nothing saved.
                    driverLicenseFrontImageDownLoadUrlListener.Successful += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {

                            driverLicenseFrontFileSaved = true;
                            driverLicenseFrontFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(layoutUploadDocDriverLicenseRootView, Resources.GetString(Resource.String.toast_id_front_image_success), Snackbar.LengthShort).Show();
                            SaveDriverInfo();

                        }

                    };

                }


            }
            catch (Exception e)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Same chain as the front upload, but for the back image under
        /// images/driverLicenseBackImage/ with the back-side listeners, flags and messages.
        /// Failures in building the chain close the progress dialog and are reported.
        /// </summary>
        public void UploadDriverLicenseBackImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                String uid = string.Empty;
                string oldImageUrl = null;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverLicenseCardBackUrl))
                    {
                        oldImageUrl = CurrentDriverModel.DriverLicenseCardBackUrl;
                    }
                    var imageUID = UtilityHelper.GetImageUID(oldImageUrl);

                    uid = firebaseAuth.CurrentUser.Uid;
                    var userRef = storageRef.Child(uid);
                    var imageRef = userRef.Child("images/driverLicenseBackImage/" + imageUID);
                    ShowProgressDialogue();
                    imageRef.PutFile(filePath).AddOnFailureListener(driverLicenseBackImageCompletionListener)
                            .AddOnSuccessListener(driverLicenseBackImageCompletionListener);

                    driverLicenseBackImageCompletionListener.Successful += (object o, EventArgs e) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverLicenseBackImageDownLoadUrlListener);
                        }
                    };

                    driverLicenseBackImageCompletionListener.Failure += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocDriverLicenseRootView, Resources.GetString(Resource.String.toast_id_back_image_fail), Snackbar.LengthShort).Show();
                    };

                    driverLicenseBackImageDownLoadUrlListener.Successful += (object o, EventArgs e) =>
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {

                            driverLicenseBackFileSaved = true;
                            driverLicenseBackFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(layoutUploadDocDriverLicenseRootView, Resources.GetString(Resource.String.toast_id_back_image_success), Snackbar.LengthShort).Show();
                            SaveDriverInfo();

                        }

                    };

                }


            }
            catch (Exception e)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                Crashes.TrackError(e);

            }
        }

        /// <summary>
        /// Entry point for writing the record, used by Submit and by both upload chains. It closes
        /// any progress dialog first, since CloseProgressDialogue does nothing when none is
        /// showing.
        /// </summary>
        private void SaveDriverInfo()
        {
            try
            {
                CloseProgressDialogue();

                SaveDriverInfoToDB();
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "SaveDriverInfo";
                Crashes.TrackError(e, errorProperties);
            }

        }
        /// <summary>
        /// Writes the newly picked images into the driver model and pushes it to the database.
        /// CurrentDriverModel is assigned only once a snapshot with children has arrived; before
        /// that, a model with just the uid carries the picked images.
        /// </summary>
        private void SaveDriverInfoToDB()
        {
            try
            {
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel == null)
                    {
                        CurrentDriverModel = new DriverModel() { UID = firebaseAuth.CurrentUser.Uid };
                    }
                    // A side is written only when it was picked and encoded in this session.
                    // Otherwise the value loaded from the snapshot is sent back unchanged.
                    if(driverLicenseFrontFileUploaded && !string.IsNullOrEmpty(driverLicenseFrontFileBase64))
                    {
                        CurrentDriverModel.DriverLicenseCardFrontUrl = driverLicenseFrontFileBase64;

                    }
                    if (driverLicenseBackFileUploaded && !string.IsNullOrEmpty(driverLicenseBackFileBase64))
                    {
                        CurrentDriverModel.DriverLicenseCardBackUrl = driverLicenseBackFileBase64;
                    }
                    if (driverEventListener == null)
                    {
                        driverEventListener = new DriverDetailEventListener();
                    }
                    // The confirmation dialog appears straight after this call returns. The code
                    // does not wait for the database write to finish.
                    driverEventListener.UpdateDriverLicense(CurrentDriverModel);
                    ShowUpdateConfirmationDialog();
                }
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "SaveDriverInfoToDB";
                Crashes.TrackError(e, errorProperties);
            }

        }

        #endregion Firebase Methods

        /// <summary>
        /// Uses the platform Android.App.AlertDialog rather than the AndroidX alias used elsewhere.
        /// Its only button returns to ExpressUploadDocumentActivity and closes this screen.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            string okText = Resources.GetString(Resource.String.dialog_button_ok);
            string dialogTitle = Resources.GetString(Resource.String.dialog_info_title);
            string dialogMessage = Resources.GetString(Resource.String.dialog_error_upload_document_submitted_message);
            try
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(dialogTitle);
                alert.SetMessage(dialogMessage);
                // The OK button navigates away before disposing the builder. Dismissing the dialog
                // without the button leaves the user on this screen.
                alert.SetNegativeButton(okText, (senderAlert, args) =>
                {
                    StartUploadDocumentActivity();
                    alert.Dispose();
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (Exception e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "ShowUpdateConfirmationDialog";
                Crashes.TrackError(e, errorProperties);
            }

        }
        private void UploadDocDriverLicenseSubmit_Click(object sender, EventArgs e)
        {
            UploadImagesToStorage();
        }
        /// <summary>
        /// Checks connectivity, then saves the picked images to the record through SaveDriverInfo.
        /// Nothing is uploaded to storage on this path.
        /// </summary>
        private void UploadImagesToStorage()
        {
            try
            {
                if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
                {
                    ShowError(Resources.GetString(Resource.String.dialog_error_title), Resources.GetString(Resource.String.dialog_error_no_internet)); return;
                }

                // Save Driver Info to the Firebase
                SaveDriverInfo();

            }
            catch (Exception e)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                    errorProperties["MethodName"] = "uploadImagesToStorage";
                Crashes.TrackError(e, errorProperties);
            }

        }
        private void UploadDocDriverLicenseBackBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEBACK_IMAGE_REQUSET);
        }

        private void UploadDocDriverLicenseFrontBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEFRONT_IMAGE_REQUSET);
        }
        private void ImgUploadDocDriverLicenseBack_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEBACK_IMAGE_REQUSET);
        }

        private void ImgUploadDocDriverLicenseFront_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERLICENSEFRONT_IMAGE_REQUSET);
        }
        private void ImgUploadDocDriverLicenseBackBtn_Click(object sender, EventArgs e)
        {
            StartUploadDocumentActivity();
        }

        /// <summary>
        /// Both the back arrow and the confirmation dialog use this. Finish removes this screen, so
        /// Back from the document list does not return to it.
        /// </summary>
        private void StartUploadDocumentActivity()
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            this.Finish();
        }
        #endregion Methods

        #region Utility Methods

        /// Builds and shows a native Android alertDialog with the given title and message.
        /// @param title        The alert's title.
        /// @param errorMessage The alert's message.

        public void ShowError(string title, string errorMessage)
        {
            // Failures here are reported but not rethrown. Many callers call ShowError from inside
            // their own catch blocks, so a throw here would escape those handlers.
            try
            {
                string closeText = Resources.GetString(Resource.String.dialog_button_close);


                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(closeText, (senderAlert, args) =>
                {
                    alert.Dispose();

                });

                alert.Show();
            }
            catch (Exception e)
            {
                if (errorProperties != null)
                    errorProperties["MethodName"] = "ShowError";
                Crashes.TrackError(e, errorProperties);
            }
        }
        /// <summary>
        /// The dialog is not cancellable, so only CloseProgressDialogue removes it. Each call
        /// replaces both stored references.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AlertDialog.Builder(this);

            alert.SetView(Resource.Layout.progressbar);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        /// <summary>
        /// Safe to call when no dialog is showing: alert is null then and nothing happens.
        /// Afterwards both fields are cleared, so a second call also does nothing.
        /// </summary>
        private void CloseProgressDialogue()
        {
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }

        }
        #endregion Utility Methods

    }
}
