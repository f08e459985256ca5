/*
 * Lets a signed-in driver pick a photo of the car's technical validity document, preview it and
 * save it to the driver's record. On creation it binds the views, gets the Firebase handles and,
 * when online with a current user, subscribes a DriverDetailEventListener whose data changes
 * rebuild CurrentDriverModel and show the stored image decoded from base64. Picking goes through a
 * system chooser; OnActivityResult decodes the result, previews it and keeps it as base64 with a
 * flag. Submit writes that base64 into the model's CarTechnicalValidityUrl through the listener's
 * update and shows a confirmation whose button returns to ExpressUploadDocumentActivity; with
 * nothing picked, submit just returns there. A separate public method uploads a file to Firebase
 * Storage and, once a download URL arrives, runs the same save; most failures show a dialog and
 * are reported to App Center Crashes.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Google.Android.Material.Snackbar;
using ExpressDriver.DataModels;
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using ExpressDriver.Helpers;
using ExpressDriver.EventListeners;
using Android.Runtime;
using StorageReference = Firebase.Storage.StorageReference;
using DataSnapshot = Firebase.Database.DataSnapshot;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// MainLauncher is false, so this screen opens only from an explicit intent; the back image,
    /// the submit path and the confirmation dialog leave through StartUploadDocumentActivity.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUploadDocCarTechnicalValidityActivity : AppCompatActivity
    {
        /// <summary>
        /// {0} receives an exception message, or a listener error message that may be null and then
        /// formats as empty text.
        /// </summary>
        const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Loaded once in OnCreate and used as the title of most error dialogs.
        /// </summary>
        string errorTitle;
        ImageView imgUploadDocCarTechnicalValidityNavigationBackBtn;
        ImageView imgUploadDocCarTechnicalValidity;
        Button uploadDocCarTechnicalValidityBtn;
        Button uploadDocCarTechnicalValiditySubmit;
        LinearLayout layoutUploadDocCarTechnicalValidityRootView;

        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;
        DriverModel CurrentDriverModel;
        DriverDetailEventListener driverEventListener;

        /// <summary>
        /// Request code 2004 is passed to ChooseImage by both the button and the image tap;
        /// OnActivityResult acts only when the result carries this code.
        /// </summary>
        const int CARTECHNICALVALIDATY_IMAGE_REQUSET = 2004;
        const int CARLICENSEBACK_IMAGE_REQUSET = 2005;
        /// <summary>
        /// Set from the picker result before decoding, so it can be non-null even when no bitmap
        /// was produced.
        /// </summary>
        Android.Net.Uri carTechnicalValidityFilePath;
        /// <summary>
        /// Set true in OnActivityResult only once the picked image decodes; it gates both the
        /// submit path and the copy of the base64 into the model.
        /// </summary>
        bool carTechnicalValidityFileUploaded;
        /// <summary>
        /// Set by the download-URL callback in UploadCarTechnicalValidityImageToStore, together
        /// with the URL below.
        /// </summary>
        bool carTechnicalValidityFileSaved;
        string carTechnicalValidityFileDownloadUrl;
        /// <summary>
        /// Base64 text of the decoded preview bitmap; this, not the file, is what
        /// SaveDriverInfoToDB stores in the model.
        /// </summary>
        string carTechnicalValidityFileBase64;

        /// <summary>
        /// Extra data sent with Crashes.TrackError; keys are overwritten in place, so a
        /// "resultCode" entry added by GetBitmap remains in every later report from this activity.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Builder and dialog of the progress overlay are set and cleared together;
        /// CloseProgressDialogue tests the builder to know a dialog is showing.
        /// </summary>
        AndroidX.AppCompat.App.AlertDialog.Builder alert;
        AndroidX.AppCompat.App.AlertDialog alertDialog;
        /// <summary>
        /// Both listeners are fields shared by every call of
        /// UploadCarTechnicalValidityImageToStore: the first receives the upload task's success or
        /// failure, the second the download URL.
        /// </summary>
        TaskCompletionListeners carTechnicalValidityImageCompletionListener = new TaskCompletionListeners();
        TaskCompletionListeners carTechnicalValidityImageDownLoadUrlListener = new TaskCompletionListeners();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // errorProperties lasts as long as the activity; each error sets MethodName to the
                // method that failed.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressUploadDocCarTechnicalValidityActivity");
                }

                // Resolved before the layout and view lookups so the catch blocks of later steps
                // have a dialog title.
                errorTitle = Resources.GetString(Resource.String.erreur);
                SetContentView(Resource.Layout.express_upload_document_cartechnicalvalidity_activity);

                // Order matters: the views must exist before a DataChange can redraw the image,
                // and InitializeFirebase must read currentUser before InitDriverEventListener
                // checks it.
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

        private void ConnectUIControl()
        {
            try
            {
                // The root layout is kept as the anchor view for Snackbar messages.
                layoutUploadDocCarTechnicalValidityRootView = FindViewById<LinearLayout>(Resource.Id.layoutUploadDocCarTechnicalValidityRootView);

                imgUploadDocCarTechnicalValidityNavigationBackBtn = FindViewById<ImageView>(Resource.Id.imgUploadDocCarTechnicalValidityNavigationBackBtn);
                imgUploadDocCarTechnicalValidityNavigationBackBtn.Click += ImgUploadDocCarTechnicalValidityNavigationBackBtn_Click;

                // The preview image and the button below both open the same picker with the same
                // request code.
                imgUploadDocCarTechnicalValidity = FindViewById<ImageView>(Resource.Id.imgUploadDocCarTechnicalValidity);
                imgUploadDocCarTechnicalValidity.Click += ImgUploadDocCarTechnicalValidity_Click;

                uploadDocCarTechnicalValidityBtn = FindViewById<Button>(Resource.Id.btnUploadCarTechnicalValidity);
                uploadDocCarTechnicalValidityBtn.Click += UploadDocCarTechnicalValidityBtn_Click;

                uploadDocCarTechnicalValiditySubmit = FindViewById<Button>(Resource.Id.btnUploadCarTechnicalValiditySubmit);
                uploadDocCarTechnicalValiditySubmit.Click += UploadDocCarTechnicalValiditySubmit_Click;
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

        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                // Read once at creation; when it is null no driver listener is created and the
                // screen starts with no stored image.
                currentUser = firebaseAuth.CurrentUser;

                storage = FirebaseStorage.Instance;
                // Root reference that the storage upload path builds its object paths on.
                storageRef = storage.GetReferenceFromUrl("gs://YOUR_FIREBASE_STORAGE_BUCKET.appspot.com");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        private void InitDriverEventListener()
        {
            // Starting offline shows the network error and skips the subscription, so
            // CurrentDriverModel stays null and no stored image is loaded.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.erreur), Resources.GetString(Resource.String.network_error));
                return;
            }

            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                // Handlers are attached before Create so an event raised during subscription
                // reaches them.
                driverEventListener.Create(currentUser.Uid, false);
            }
        }

        private void SetUIFromModel()
        {
            // CarTechnicalValidityUrl is treated as base64 image text, as written by
            // SaveDriverInfoToDB; an empty value or a null decode result leaves the current image
            // untouched.
            if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarTechnicalValidityUrl))
            {
                var bitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.CarTechnicalValidityUrl);
                if (bitmap != null)
                {
                    imgUploadDocCarTechnicalValidity.SetImageBitmap(bitmap);
                }
            }
        }

        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {

            if (sender != null && sender is DriverDetailEventListener)
            {
                var eventListener = sender as DriverDetailEventListener;
                // Error may be null; the ?. turns that into an empty detail in the message instead
                // of throwing.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, eventListener.Error?.Message));
            }
        }

        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    var eventListener = sender as DriverDetailEventListener;
                    // Snapshots with no value or no children are ignored, so the previous model
                    // stays. Each accepted change replaces the whole model and redraws, which can
                    // overwrite a preview picked earlier, while the picked base64 still waits for
                    // submit.
                    if (eventListener.Snapshot.Value != null && eventListener.Snapshot.HasChildren)
                    {
                        DataSnapshot childSnapshot = eventListener.Snapshot;

                        CurrentDriverModel = new DriverModel(childSnapshot);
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

        private void ChooseImage(int requestId)
        {
            try
            {
                var title = Resources.GetString(Resource.String.choisirimage);
                Intent pickIntent = new Intent();
                pickIntent.SetType("image/*");
                pickIntent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(pickIntent, title), requestId);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap bitmap = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // All four conditions must hold: cancelling the picker or another request code
                // leaves every field as it was.
                if (requestCode == CARTECHNICALVALIDATY_IMAGE_REQUSET && resultCode == Result.Ok && data != null && data.Data != null)
                {

                    // The path is stored before decoding; if decoding yields null the path is set
                    // but the flag stays false, and UploadImagesToStorage treats that as nothing
                    // picked.
                    carTechnicalValidityFilePath = data.Data;
                    // A null bitmap here means GetBitmap already showed and reported an
                    // IOException.
                    bitmap = GetBitmap(carTechnicalValidityFilePath, requestCode);

                    if (bitmap != null)
                    {
                        imgUploadDocCarTechnicalValidity.SetImageBitmap(bitmap);
                        carTechnicalValidityFileUploaded = true;
                        carTechnicalValidityFileBase64 = UtilityHelper.ConvertImageToBase64(bitmap);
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
            Bitmap bitmap = null;
            try
            {
                // Android 10 (API 29, Q) and later decode through ImageDecoder; older versions
                // fall back to MediaStore.Images.Media.GetBitmap.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    bitmap =
                            ImageDecoder.DecodeBitmap(
                                    ImageDecoder.CreateSource(this.ContentResolver, imagePath));
                }
                else
                {
                    bitmap =
                                 Android.Provider.MediaStore.Images.Media.GetBitmap(this.ContentResolver, imagePath);
                }
            }
            catch (System.IO.IOException e)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, e.Message));
                if (errorProperties != null)
                {
                    // The key is named resultCode but holds the request code passed in.
                    errorProperties["resultCode"] = requestCode.ToString();
                }
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "GetBitmap";
                }

                Crashes.TrackError(e, errorProperties);
            }
            return bitmap;
        }

        /// <summary>
        /// Uploads filePath to Firebase Storage, then requests its download URL; on success it
        /// records the URL and calls SaveDriverInfo, which saves the base64 copy from the last pick
        /// rather than the URL.
        /// </summary>
        public void UploadCarTechnicalValidityImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                var driverId = string.Empty;
                string pictureAlreadyUploadUid = null;
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    // The value already stored for this document is passed to GetImageUID when
                    // present, otherwise null.
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.CarTechnicalValidityUrl))
                    {
                        pictureAlreadyUploadUid = CurrentDriverModel.CarTechnicalValidityUrl;
                    }

                    driverId = firebaseAuth.CurrentUser.Uid;
                    var childRef = storageRef.Child(driverId);

                    var imageUID = UtilityHelper.GetImageUID(pictureAlreadyUploadUid);
                    // The object path is built as {uid}/images/CarTechnicalValidityImage/{imageUID}
                    // under the bucket root set in InitializeFirebase.
                    var imageRef = childRef.Child("images/CarTechnicalValidityImage/" + imageUID);

                    // The overlay is not cancelable; it is closed by the upload failure handler,
                    // the download-URL handler or the catch below.
                    ShowProgressDialogue();
                    imageRef.PutFile(filePath).AddOnFailureListener(carTechnicalValidityImageCompletionListener).AddOnSuccessListener(carTechnicalValidityImageCompletionListener);

                    // Upload success only chains GetDownloadUrl on the same reference; the
                    // progress overlay stays open until that second result.
                    carTechnicalValidityImageCompletionListener.Successful += (o, e) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(carTechnicalValidityImageDownLoadUrlListener);
                        }
                    };

                    carTechnicalValidityImageCompletionListener.Failure += (w, r) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocCarTechnicalValidityRootView, Resources.GetString(Resource.String.uploadimagefailure), Snackbar.LengthShort).Show();
                    };

                    carTechnicalValidityImageDownLoadUrlListener.Successful += (o, e) =>
                    {
                        CloseProgressDialogue();
                        // A null successResult still closes the progress overlay but leaves the
                        // saved flag and URL unchanged and saves nothing.
                        if (o is TaskCompletionListeners && ((TaskCompletionListeners)o).successResult != null)
                        {
                            carTechnicalValidityFileSaved = true;
                            carTechnicalValidityFileDownloadUrl = Convert.ToString(((TaskCompletionListeners)o).successResult);
                            Snackbar.Make(layoutUploadDocCarTechnicalValidityRootView, Resources.GetString(Resource.String.savefilesuccess), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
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

        private void SaveDriverInfo()
        {
            try
            {
                // Closes any progress overlay first; on the submit path none was opened, and the
                // null check in CloseProgressDialogue makes this call harmless.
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

        private void SaveDriverInfoToDB()
        {
            try
            {
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    // CurrentDriverModel is set only by a DataChange event, so saving before the
                    // profile has loaded uses a model with just the uid; the update writes only
                    // the picked image.
                    if (CurrentDriverModel == null)
                    {
                        CurrentDriverModel = new DriverModel() { UID = firebaseAuth.CurrentUser.Uid };
                    }
                    // Without a decoded pick, the model is sent with whatever
                    // CarTechnicalValidityUrl it already holds.
                    if (carTechnicalValidityFileUploaded && !string.IsNullOrEmpty(carTechnicalValidityFileBase64))
                    {
                        CurrentDriverModel.CarTechnicalValidityUrl = carTechnicalValidityFileBase64;
                    }

                    // A listener created here gets no Create call; it is used only to send the
                    // update.
                    if (driverEventListener == null)
                    {
                        driverEventListener = new DriverDetailEventListener();
                    }
                    driverEventListener.UpdateCarTechnicalValidityUrl(CurrentDriverModel);
                    // Shown as soon as the update call returns.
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

        private void ShowUpdateConfirmationDialog()
        {
            Android.App.AlertDialog.Builder alert;
            var cancelMsg = Resources.GetString(Resource.String.cancel);
            var title = Resources.GetString(Resource.String.infoenregistre);
            var message = Resources.GetString(Resource.String.documentdriver);
            try
            {
                alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(message);

                // The only button uses the cancel text and leads back to the document list;
                // closing the dialog another way keeps the user on this screen.
                alert.SetNegativeButton(cancelMsg, (senderAlert, args) =>
                {
                    StartUploadDocumentActivity();
                    alert.Dispose();
                });

                var dialog = alert.Create();
                dialog.Show();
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

        private void UploadDocCarTechnicalValiditySubmit_Click(object sender, EventArgs e)
        {
            // Connectivity is checked again at submit since it may have changed after OnCreate.
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.erreur), Resources.GetString(Resource.String.network_error));
                return;
            }
            UploadImagesToStorage();
        }

        private void UploadImagesToStorage()
        {
            try
            {
                // Example: a pick that decoded sets both values, so the driver record is saved; a
                // cancelled pick or a failed decode leaves the flag false, and the user goes
                // straight back to the document list with nothing written.
                if (carTechnicalValidityFileUploaded && carTechnicalValidityFilePath != null)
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

        private void UploadDocCarTechnicalValidityBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(CARTECHNICALVALIDATY_IMAGE_REQUSET);
        }

        private void ImgUploadDocCarTechnicalValidity_Click(object sender, EventArgs e)
        {
            ChooseImage(CARTECHNICALVALIDATY_IMAGE_REQUSET);
        }

        private void ImgUploadDocCarTechnicalValidityNavigationBackBtn_Click(object sender, EventArgs e)
        {
            // Goes back without saving any picked image.
            StartUploadDocumentActivity();
        }

        private void StartUploadDocumentActivity()
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            // Finish removes this activity, so pressing back on the document list does not return
            // here.
            Finish();
        }

        public void ShowError(string title, string errorMessage)
        {
            try
            {
                var cancelMsg = Resources.GetString(Resource.String.cancel);
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);

                // A single cancel button that just closes the dialog.
                alert.SetNegativeButton(cancelMsg, (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                alert.Show();
            }
            catch (Exception ex)
            {
                // A failure while showing the error dialog is only reported to Crashes.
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
            // Uses the ProgressDialog layout and cannot be dismissed by the user, so only
            // CloseProgressDialogue removes it.
            alert.SetView(Resource.Layout.ProgressDialog);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }

        void CloseProgressDialogue()
        {
            // Testing alert stands for testing alertDialog since both are set and cleared
            // together; a second call finds null and does nothing.
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }


    }
}
