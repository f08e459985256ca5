/*
 * Lets the current Firebase user pick a car photo from the device, preview it, and save it to
 * their driver record as a Base64 string in CarUrl. OnCreate wires the views and gets the Firebase
 * handles. When online, it subscribes a DriverDetailEventListener whose snapshots fill
 * CurrentDriverModel and show any stored photo. Picking goes through a chooser intent and
 * OnActivityResult, which decodes the image and keeps its Base64 form. Submit writes it through
 * UpdateCarPhoto, and a confirmation dialog leads on to ExpressUploadDocumentActivity.
 * UploadCarImageToStore is a separate path that puts the file in Firebase Storage and saves the
 * record once a download URL arrives; errors show a dialog and go to App Center with the shared
 * errorProperties.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Crashes;
using static Android.App.AlertDialog;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// Not the launcher entry and kept in history, so leaving it calls Finish explicitly.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUploadDocCarPhotoActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Variables

        /// <summary>
        /// The {0} slot takes an exception message; a null message formats as an empty string,
        /// leaving the detail blank.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        /// <summary>
        /// Loaded in OnCreate before the rest of the setup, so later error dialogs have a title.
        /// </summary>
        string errorTitle;

        ImageView imgUploadDocCarPhotoNavigationBackBtn;
        ImageView imgUploadDocCarPhoto;
        Button uploadDocCarPhotoBtn;
        Button uploadDocCarPhotoSubmit;
        LinearLayout layoutUploadDocCarPhotoRootView;

        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;

        FirebaseUser currentUser;
        DriverModel CurrentDriverModel;
        DriverDetailEventListener driverEventListener;

        private readonly Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Created once per activity and shared by every call of UploadCarImageToStore; one follows
        /// the upload task, the other the download-URL task.
        /// </summary>
        private readonly TaskCompletionListeners carImageCompletionListener = new TaskCompletionListeners();
        private readonly TaskCompletionListeners carImageDownLoadUrlListener = new TaskCompletionListeners();


        /// <summary>
        /// Passed to the chooser and matched in OnActivityResult to recognise the car photo result.
        /// </summary>
        const int CAR_IMAGE_REQUSET = 2001;

        /// <summary>
        /// Content URI of the last picked image; it is set before decoding, so it changes even if
        /// decoding then fails.
        /// </summary>
        Android.Net.Uri carFilePath;
        /// <summary>
        /// Set when a picked image decoded to a bitmap, not when anything reached the server;
        /// Submit saves only when this and carFilePath are both set.
        /// </summary>
        bool carFileUploaded = false;
        bool carFileSaved = false;

        string carFileDownloadUrl;
        /// <summary>
        /// Base64 of the picked bitmap; this, not a URL, is what goes into CarUrl and what
        /// SetUIFromModel decodes again.
        /// </summary>
        string carFileBase64;

        /// <summary>
        /// Builder and dialog of the loading overlay; both are non-null only while it shows, and
        /// CloseProgressDialogue uses alert as the flag.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        AndroidX.AppCompat.App.AlertDialog alertDialog;

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // errorProperties lives as long as the activity and is shared by every handler.
                // Each error sets MethodName to the method that failed.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressUploadDocCarPhotoActivity");
                }

                errorTitle = Resources.GetString(Resource.String.errortitle);
                SetContentView(Resource.Layout.activity_express_uploaddoccarphoto);

                // SetContentView must come first or the FindViewById calls return null;
                // InitializeFirebase must precede InitDriverEventListener, which reads
                // currentUser.
                ConnectUIControl();
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnCreate";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        #region Control Connect
        /// <summary>
        /// Each lookup is cast directly; a missing id gives null, the += throws, and the catch
        /// reports it, leaving the later controls unwired.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                layoutUploadDocCarPhotoRootView = (LinearLayout)FindViewById(Resource.Id.layoutUploadDocCarPhotoRootView);

                imgUploadDocCarPhotoNavigationBackBtn = (ImageView)FindViewById(Resource.Id.imgUploadDocCarPhotoNavigationBackBtn);
                // Back opens ExpressUploadDocumentActivity and finishes this one without saving.
                imgUploadDocCarPhotoNavigationBackBtn.Click += ImgUploadDocCarPhotoNavigationBackBtn_Click;

                imgUploadDocCarPhoto = (ImageView)FindViewById(Resource.Id.imgUploadDocCarPhoto);
                // The preview image and the button open the same chooser with the same request
                // code.
                imgUploadDocCarPhoto.Click += ImgUploadDocCarPhoto_Click;

                uploadDocCarPhotoBtn = (Button)FindViewById(Resource.Id.uploadDocCarPhotoBtn);
                uploadDocCarPhotoBtn.Click += UploadDocCarPhotoBtn_Click;

                uploadDocCarPhotoSubmit = (Button)FindViewById(Resource.Id.uploadDocCarPhotoSubmit);
                uploadDocCarPhotoSubmit.Click += UploadDocCarPhotoSubmit_Click;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ConnectUIControl";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion

        #region Firebase Init
        private void InitializeFirebase()
        {
            try
            {
                // currentUser is read once here to start the driver listener; the save paths read
                // firebaseAuth.CurrentUser again.
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;

                storage = FirebaseStorage.Instance;
                // Uploads from UploadCarImageToStore hang off this bucket root, under the user's
                // uid.
                storageRef = storage.GetReferenceFromUrl("gs://YOUR_FIREBASE_STORAGE_BUCKET");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        private void InitDriverEventListener()
        {
            // Without a connection the driver record is never loaded, so CurrentDriverModel stays
            // null and saving later writes just the picked photo under the uid.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.errortitle), Resources.GetString(Resource.String.internetconnectionrequireddesc));
                return;
            }

            // With nobody signed in, no listener starts, no snapshot arrives, and
            // SaveDriverInfoToDB later creates a listener itself.
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                // Handlers are attached before Create so that no event raised during subscription
                // is missed.
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                driverEventListener.Create(currentUser.Uid, false);
            }
        }
        #endregion

        #region Set UI from Model
        /// <summary>
        /// Set car image from driver model
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null)
            {
                // CarUrl holds Base64 image data, as SaveDriverInfoToDB writes it; a string that
                // gives no bitmap leaves the current preview in place.
                if (!string.IsNullOrEmpty(CurrentDriverModel.CarUrl))
                {
                    Bitmap carBitMap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.CarUrl);
                    if (carBitMap != null)
                    {
                        imgUploadDocCarPhoto.SetImageBitmap(carBitMap);
                    }
                }
            }
        }
        #endregion

        #region Database Events
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                var listener = sender as DriverDetailEventListener;
                // A null Error gives a message with an empty detail; unlike the other handlers,
                // this one does not report to App Center.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, listener.Error?.Message));
            }
        }
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    var listener = sender as DriverDetailEventListener;
                    // Empty or childless snapshots are ignored, so CurrentDriverModel keeps its
                    // last value, possibly null. A later snapshot replaces the preview with the
                    // stored photo, while carFileBase64 still holds the picked one that Submit
                    // will save.
                    if (listener.Snapshot.Value != null && listener.Snapshot.HasChildren)
                    {
                        var snapShot = listener.Snapshot;
                        CurrentDriverModel = new DriverModel(snapShot);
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
        #endregion

        #region File Upload
        private void ChooseImage(int requestId)
        {
            try
            {
                string title = Resources.GetString(Resource.String.ChooseImageTitle);
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, title), requestId);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap bitMap = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Other request codes and cancelled picks leave the previous selection and flags
                // untouched.
                if (requestCode == CAR_IMAGE_REQUSET && resultCode == Result.Ok)
                {
                    if (data != null && data.Data != null)
                    {
                        carFilePath = data.Data;

                        // GetBitmap returns null after an IOException it has already reported;
                        // other exceptions reach the catch below.
                        bitMap = GetBitmap(carFilePath, requestCode);

                        if (bitMap != null)
                        {
                            imgUploadDocCarPhoto.SetImageBitmap(bitMap);
                            carFileUploaded = true;

                            // The Base64 copy is made now, so Submit does not need to read
                            // carFilePath again.
                            carFileBase64 = UtilityHelper.ConvertImageToBase64(bitMap);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnActivityResult";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }
        private Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitMap = null;
            try
            {
                // Below Android 10 (API 29) the MediaStore helper is used; from 10 on,
                // ImageDecoder replaces that deprecated call.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                {
                    bitMap = MediaStore.Images.Media.GetBitmap(ContentResolver, imagePath);
                }
                else
                {
                    bitMap = ImageDecoder.DecodeBitmap(ImageDecoder.CreateSource(this.ContentResolver, imagePath));
                }

            }
            catch (System.IO.IOException ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // The request code is recorded under the key "resultCode". Like "MethodName", it
                // is set by each failure, so it names the image that failed last.
                if (errorProperties != null)
                {
                    errorProperties["resultCode"] = requestCode.ToString();
                }
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "GetBitmap";
                }

                Crashes.TrackError(ex, errorProperties);
            }
            return bitMap;
        }
        /// <summary>
        /// Uploads the file to Storage at &lt;uid&gt;/images/CarImage/&lt;name&gt; and chains the
        /// steps through events. Upload success requests the download URL, URL success records it
        /// and saves the driver record, and upload failure closes the overlay and shows a snackbar.
        /// </summary>
        public void UploadCarImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string path = string.Empty;
                string imageUID = string.Empty;
                string oldImageName = null;

                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarUrl))
                    {
                        // The stored CarUrl feeds GetImageUID, so the new object name depends on
                        // it; with no stored photo, GetImageUID receives null.
                        oldImageName = CurrentDriverModel.CarUrl;
                    }

                    path = firebaseAuth.CurrentUser.Uid;
                    var rootRef = storageRef.Child(path);

                    imageUID = UtilityHelper.GetImageUID(oldImageName);
                    var imageRef = rootRef.Child("images/CarImage/" + imageUID);

                    // Shown before PutFile; the failure handler and the download-URL handler close
                    // it.
                    ShowProgressDialogue();

                    imageRef.PutFile(filePath)
                    .AddOnFailureListener(carImageCompletionListener)
                    .AddOnSuccessListener(carImageCompletionListener);

                    // Handlers are attached after PutFile. When called on the UI thread they still
                    // run, since task listeners added without an executor are called on the main
                    // thread after this method returns.
                    carImageCompletionListener.Successful += (o, ea) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carImageDownLoadUrlListener);
                        }
                    };

                    carImageCompletionListener.Failure += (w, r) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocCarPhotoRootView, Resources.GetString(Resource.String.uploadedfailedtext), Snackbar.LengthShort).Show();
                    };

                    carImageDownLoadUrlListener.Successful += (o, ea) =>
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners listener)
                        {
                            // A null result skips the save, although the overlay has already been
                            // closed.
                            if (listener.successResult != null)
                            {
                                carFileSaved = true;
                                carFileDownloadUrl = Convert.ToString(listener.successResult);

                                Snackbar.Make(layoutUploadDocCarPhotoRootView, Resources.GetString(Resource.String.uploadedsuccesstext), Snackbar.LengthShort).Show();

                                // SaveDriverInfo calls CloseProgressDialogue again; that does
                                // nothing, because alert is already null.
                                SaveDriverInfo();
                            }
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                CloseProgressDialogue();
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));

                Crashes.TrackError(ex);
            }
        }




        /// <summary>
        /// Reached from Submit and from the storage callback; closing the overlay first keeps it
        /// from covering the confirmation dialog.
        /// </summary>
        private void SaveDriverInfo()
        {
            try
            {
                CloseProgressDialogue();
                SaveDriverInfoToDB();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SaveDriverInfo";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// CurrentDriverModel is only set once the driver listener delivers a snapshot with
        /// children; if Submit runs before that, a model with just the uid carries the photo.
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
                    // Without a newly picked image the record is still written, with its current
                    // CarUrl.
                    if (carFileUploaded && !string.IsNullOrEmpty(carFileBase64))
                    {
                        CurrentDriverModel.CarUrl = carFileBase64;
                    }

                    // When the screen started offline or signed out, no listener exists, so a bare
                    // one is made just to call UpdateCarPhoto.
                    if (driverEventListener == null) driverEventListener = new DriverDetailEventListener();
                    
                    // The confirmation dialog opens as soon as this call returns; nothing here
                    // waits on a completion callback.
                    driverEventListener.UpdateCarPhoto(CurrentDriverModel);

                    ShowUpdateConfirmationDialog();
                }
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "SaveDriverInfoToDB";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// Uses the platform AlertDialog; its only button, labelled with the cancel string, moves
        /// on to ExpressUploadDocumentActivity. A builder is cancelable by default, so dismissing
        /// with Back keeps the user on this screen.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            Android.App.AlertDialog.Builder alert;
            var okbuttonText = Resources.GetString(Resource.String.cancel);
            var titleMsg = Resources.GetString(Resource.String.updatesuccess);
            var updatemsg = Resources.GetString(Resource.String.uploadProfilePhotoMsg);

            try
            {
                alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(titleMsg);
                alert.SetMessage(updatemsg);
                alert.SetNegativeButton(okbuttonText, (senderAlert, args) =>
                {
                    StartUploadDocumentActivity();

                    alert.Dispose();
                });
                Dialog diags = alert.Create();
                diags.Show();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowUpdateConfirmationDialog";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion
        /// <summary>
        /// An offline submit stops here with an error, and nothing is saved.
        /// </summary>
        private void UploadDocCarPhotoSubmit_Click(object sender, EventArgs e)
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.errortitle), Resources.GetString(Resource.String.internetconnectionrequireddesc));
                return;
            }

            UploadImagesToStorage();
        }
        private void UploadImagesToStorage()
        {
            try
            {
                // With no picked photo, Submit just moves on to the document screen; with one, it
                // writes the Base64 straight to the database, not through Storage.
                if (carFileUploaded && carFilePath != null)
                {
                    SaveDriverInfo();
                }
                else
                {
                    StartUploadDocumentActivity();
                }
            }
            catch (Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "uploadImagesToStorage";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void UploadDocCarPhotoBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CAR_IMAGE_REQUSET);
        }

        private void ImgUploadDocCarPhoto_Click(object sender, EventArgs e)
        {
            ChooseImage(CAR_IMAGE_REQUSET);
        }

        private void ImgUploadDocCarPhotoNavigationBackBtn_Click(object sender, EventArgs e)
        {
            StartUploadDocumentActivity();
        }
        /// <summary>
        /// Finish removes this activity, so Back from the next screen does not return here.
        /// </summary>
        private void StartUploadDocumentActivity()
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            Finish();
        }

        #region Diaglog Methods
        /// <summary>
        /// Failures inside this method are only reported, never shown, so a dialog error cannot
        /// call ShowError again.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                var okbuttonText = Resources.GetString(Resource.String.cancel);

                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okbuttonText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }

                Crashes.TrackError(ex, errorProperties);
            }
        }

        private void ShowProgressDialogue()
        {
            // SetCancelable(false) keeps the overlay up until CloseProgressDialogue runs, so the
            // user cannot act during an upload.
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.custom_loading);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }
        private void CloseProgressDialogue()
        {
            // Does nothing when no overlay is showing, which lets SaveDriverInfo call it
            // unconditionally.
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
        #endregion
    }
}
