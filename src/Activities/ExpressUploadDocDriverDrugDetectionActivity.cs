/*
 * Lets a signed-in driver pick a drug detection document image, preview it, and save it to their
 * driver record as base64 text. OnCreate wires the views, takes Firebase handles and subscribes to
 * the driver record; each non-empty snapshot rebuilds CurrentDriverModel and shows the stored
 * image. Picking goes through ChooseImage and OnActivityResult, which set the file path, the
 * picked flag and the base64 string. Submit passes those fields to SaveDriverInfo and
 * SaveDriverInfoToDB, which write the model and then return to ExpressUploadDocumentActivity.
 * UploadDriverDrugDetectionImageToStore is a separate path that uploads the file to Firebase
 * Storage before the same save.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using Google.Android.Material.Snackbar;

namespace ExpressDriver.Activities
{
    /// <summary>
    /// MainLauncher is false, so this screen is opened from elsewhere. The in-screen exits go
    /// through StartUploadDocumentActivity, which also finishes it.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUploadDocDriverDrugDetectionActivity : AppCompatActivity
    {
        #region Private Constants
        /// <summary>
        /// Each catch block here fills {0} with the exception message through string.Format. A null
        /// message leaves the placeholder empty.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        #endregion

        #region Private Variables
        /// <summary>
        /// Set in OnCreate after base.OnCreate, so an error raised before that point shows a dialog
        /// with a null title.
        /// </summary>
        private string errorTitle;

        private ImageView imgUploadDocDriverDrugDetectionNavigationBackBtn;
        private ImageView imgUploadDocDriverDrugDetection;
        private Button uploadDocDriverDrugDetectionBtn;

        private Button uploadDocDriverDrugDetectionSubmit;

        private LinearLayout layoutUploadDocDriverDrugDetectionRootView;

        FirebaseStorage storage;
        StorageReference storageRef;
        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;
        DriverModel CurrentDriverModel;
        DriverDetailEventListener driverEventListener;
        /// <summary>
        /// ClassName is added once; MethodName is overwritten by each failing method. GetBitmap
        /// also adds a resultCode entry, which stays and is sent with every later report from this
        /// activity.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// Both the pick button and the image view start the picker with this code, and
        /// OnActivityResult ignores results with any other code.
        /// </summary>
        private const int DRIVERDRUGDETECTION_IMAGE_REQUSET = 2009;
        private Android.Net.Uri driverDrugDetectionFilePath;
        /// <summary>
        /// Set true only when a picked image decodes to a bitmap. Together with a non-null
        /// driverDrugDetectionFilePath it lets Submit save instead of just leaving.
        /// </summary>
        private bool driverDrugDetectionFileUploaded;
        /// <summary>
        /// This flag and driverDrugDetectionFileDownloadUrl are set only by the storage upload
        /// path, after GetDownloadUrl succeeds.
        /// </summary>
        private bool driverDrugDetectionFileSaved;
        private string driverDrugDetectionFileDownloadUrl;
        /// <summary>
        /// The value SaveDriverInfoToDB writes into DriverDrugDetectionUrl, encoded from the
        /// decoded bitmap rather than read from the file.
        /// </summary>
        private string driverDrugDetectionFileBase64;

        /// <summary>
        /// One listener for the PutFile task and one for GetDownloadUrl, created once per activity.
        /// The upload method adds its handlers with +=, so each further call on the same instance
        /// leaves the earlier handlers subscribed too.
        /// </summary>
        private TaskCompletionListeners driverDrugDetectionImageCompletionListener = new TaskCompletionListeners();
        private TaskCompletionListeners driverDrugDetectionImageDownLoadUrlListener = new TaskCompletionListeners();

        /// <summary>
        /// The progress dialog pair. CloseProgressDialogue treats a non-null builder as meaning a
        /// dialog is showing.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog.Builder alert;
        private AndroidX.AppCompat.App.AlertDialog alertDialog;
        #endregion

        #region Protected Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // errorProperties is shared by every handler in this activity. Each method that
                // fails sets "MethodName" to its own name before reporting.
                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressUploadDocDriverDrugDetectionActivity");
                }
                errorTitle = Resources.GetString(Resource.String.ErrorTitle);
                SetContentView(Resource.Layout.expressuploaddocdriverdrugdetection);
                // Views are wired before the listener subscribes, so SetUIFromModel finds
                // imgUploadDocDriverDrugDetection. InitDriverEventListener needs the currentUser
                // captured by InitializeFirebase.
                ConnectUIControl();
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (Exception ex)
            {
                // The steps share one try, so a failure skips the steps after it.
                // InitDriverEventListener has no catch of its own, so its exceptions land here.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnCreate";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Each FindViewById result is used at once. A missing id throws before the later controls
        /// get their Click handlers, and the catch below reports it.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                layoutUploadDocDriverDrugDetectionRootView = FindViewById<LinearLayout>(Resource.Id.layoutUploadDocDriverDrugDetectionRootView);
                imgUploadDocDriverDrugDetectionNavigationBackBtn = FindViewById<ImageView>(Resource.Id.imgUploadDocDriverDrugDetectionNavigationBackBtn);
                imgUploadDocDriverDrugDetectionNavigationBackBtn.Click += ImgUploadDocDriverDrugDetectionNavigationBackBtn_Click;
                imgUploadDocDriverDrugDetection = FindViewById<ImageView>(Resource.Id.imgUploadDocDriverDrugDetection);
                imgUploadDocDriverDrugDetection.Click += ImgUploadDocDriverDrugDetection_Click;
                uploadDocDriverDrugDetectionBtn = FindViewById<Button>(Resource.Id.uploadDocDriverDrugDetectionBtn);
                uploadDocDriverDrugDetectionBtn.Click += UploadDocDriverDrugDetectionBtn_Click;
                uploadDocDriverDrugDetectionSubmit = FindViewById<Button>(Resource.Id.uploadDocDriverDrugDetectionSubmit);
                uploadDocDriverDrugDetectionSubmit.Click += UploadDocDriverDrugDetectionSubmit_Click;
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
                // Captured once. A null user means InitDriverEventListener subscribes nothing.
                currentUser = firebaseAuth.CurrentUser;
                storage = FirebaseStorage.Instance;
                // storageRef is used only by UploadDriverDrugDetectionImageToStore, as the root
                // for per-user folders.
                storageRef = storage.GetReferenceFromUrl("gs://YOUR_PROJECT_ID.appspot.com");
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // Unlike most handlers here, this report is sent without errorProperties.
                Crashes.TrackError(ex);
            }
        }
        private void InitDriverEventListener()
        {
            // With no connection the driver record is never loaded. The screen stays usable, and
            // saving then writes just the picked image under the uid.
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.ErrorTitle), Resources.GetString(Resource.String.ErrorForNetworkConnection));
                return;
            }

            // Handlers are attached before Create, so they are in place for anything the listener
            // raises after it starts.
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                driverEventListener.Create(currentUser.Uid, false);
            }
        }

        /// <summary>
        /// DriverDrugDetectionUrl holds base64 text, not a link, and is decoded straight to a
        /// bitmap. If decoding gives null, the image view keeps what it showed. A snapshot that
        /// arrives after a pick replaces the preview with the stored image, while
        /// driverDrugDetectionFileBase64 still holds the pick.
        /// </summary>
        private void SetUIFromModel()
        {
            if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverDrugDetectionUrl))
            {
                Bitmap bitmapImage = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.DriverDrugDetectionUrl);
                if (bitmapImage != null)
                {
                    imgUploadDocDriverDrugDetection.SetImageBitmap(bitmapImage);
                }
            }
        }

        /// <summary>
        /// Shows the listener's Error message without reporting to Crashes. A null Error leaves the
        /// template's placeholder empty.
        /// </summary>
        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener driverDetailEventListener = (sender as DriverDetailEventListener);
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, driverDetailEventListener.Error?.Message));
            }
        }
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener driverDetailEventListener = (sender as DriverDetailEventListener);
                    // A null or childless snapshot leaves CurrentDriverModel as it was. For a new
                    // driver it stays null until SaveDriverInfoToDB creates one.
                    if (driverDetailEventListener.Snapshot.Value != null && driverDetailEventListener.Snapshot.HasChildren)
                    {
                        DataSnapshot dataSnapshot = driverDetailEventListener.Snapshot;
                        CurrentDriverModel = new DriverModel(dataSnapshot);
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
        /// <summary>
        /// Asks for any image through ACTION_GET_CONTENT inside a titled chooser. The choice comes
        /// back in OnActivityResult with requestId.
        /// </summary>
        private void ChooseImage(int requestId)
        {
            try
            {
                string title = Resources.GetString(Resource.String.uploaddocument_achoose);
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
            Bitmap selectedImage = null;
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled pick or empty result leaves all earlier pick state as it was.
                if (requestCode == DRIVERDRUGDETECTION_IMAGE_REQUSET && resultCode == Result.Ok && null != data && null != data.Data)
                {
                    // The path is stored before decoding. If a later pick fails to decode, the
                    // flag and base64 from the earlier successful pick remain, paired with the new
                    // path.
                    driverDrugDetectionFilePath = data.Data;
                    selectedImage = GetBitmap(driverDrugDetectionFilePath, requestCode);
                    if (selectedImage != null)
                    {
                        imgUploadDocDriverDrugDetection.SetImageBitmap(selectedImage);
                        driverDrugDetectionFileUploaded = true;
                        driverDrugDetectionFileBase64 = UtilityHelper.ConvertImageToBase64(selectedImage);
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
        /// <summary>
        /// API 29 and up decode through ImageDecoder; older versions use
        /// MediaStore.Images.Media.GetBitmap. Only IOException is caught here and returns null.
        /// Other exceptions reach OnActivityResult's catch.
        /// </summary>
        private Bitmap GetBitmap(Android.Net.Uri imagePath, int requestCode)
        {
            Bitmap bitmap = null;
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    bitmap = ImageDecoder.DecodeBitmap(ImageDecoder.CreateSource(this.ContentResolver, imagePath));
                }
                else
                {
                    bitmap = Android.Provider.MediaStore.Images.Media.GetBitmap(this.ContentResolver, imagePath);
                }
            }
            catch (System.IO.IOException ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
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
            return bitmap;
        }

        /// <summary>
        /// Stores the file under "&lt;uid&gt;/images/DriverDrugDetectionImage/&lt;id&gt;", where
        /// the id comes from GetImageUID given the stored value or null. PutFile success requests
        /// the download URL. Failure closes the progress dialog and shows a snackbar. A download
        /// URL closes the dialog, records the URL and calls SaveDriverInfo.
        /// </summary>
        public void UploadDriverDrugDetectionImageToStore(Android.Net.Uri filePath)
        {
            try
            {
                string folder = string.Empty; string uid;
                string existingFilePath = null;
                // A signed-out user makes CurrentUser null, so reading Uid throws. The catch then
                // closes the progress dialog, which does nothing if it was never shown.
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    if (CurrentDriverModel != null && !string.IsNullOrEmpty(CurrentDriverModel.DriverDrugDetectionUrl))
                    {
                        existingFilePath = CurrentDriverModel.DriverDrugDetectionUrl;
                    }

                    folder = firebaseAuth.CurrentUser.Uid;
                    var stRef = storageRef.Child(folder);
                    uid = UtilityHelper.GetImageUID(existingFilePath);
                    var imageRef = stRef.Child("images/DriverDrugDetectionImage/" + uid);
                    ShowProgressDialogue();
                    imageRef.PutFile(filePath).AddOnFailureListener(driverDrugDetectionImageCompletionListener).AddOnSuccessListener(driverDrugDetectionImageCompletionListener);
                    driverDrugDetectionImageCompletionListener.Successful += delegate (object o, EventArgs e)
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(driverDrugDetectionImageDownLoadUrlListener);
                        }
                    };
                    driverDrugDetectionImageCompletionListener.Failure += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(layoutUploadDocDriverDrugDetectionRootView, Resources.GetString(Resource.String.DocumentFailMsg), Snackbar.LengthShort).Show();
                    };
                    driverDrugDetectionImageDownLoadUrlListener.Successful += delegate (object o, EventArgs e)
                    {
                        CloseProgressDialogue();

                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            driverDrugDetectionFileSaved = true;
                            // The URL is kept only in this field. SaveDriverInfoToDB still writes
                            // the base64 string, not this URL.
                            driverDrugDetectionFileDownloadUrl = Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(layoutUploadDocDriverDrugDetectionRootView, Resources.GetString(Resource.String.DocumentUploadedMsg), Snackbar.LengthShort).Show();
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

        /// <summary>
        /// Closing first covers the upload path, where the dialog may still be up. On the submit
        /// path no dialog exists, so the close does nothing.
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

        private void SaveDriverInfoToDB()
        {
            try
            {
                if (firebaseAuth != null && !string.IsNullOrEmpty(firebaseAuth.CurrentUser.Uid))
                {
                    // Before the driver snapshot has arrived, a model with just the uid carries
                    // the picked image.
                    if (CurrentDriverModel == null)
                    {
                        CurrentDriverModel = new DriverModel() { UID = firebaseAuth.CurrentUser.Uid };
                    }
                    // Without a successful pick, the model is written back with its current
                    // DriverDrugDetectionUrl unchanged.
                    if (driverDrugDetectionFileUploaded && !string.IsNullOrEmpty(driverDrugDetectionFileBase64))
                    {
                        CurrentDriverModel.DriverDrugDetectionUrl = driverDrugDetectionFileBase64;
                    }
                    if (driverEventListener == null)
                    {
                        driverEventListener = new DriverDetailEventListener();
                    }
                    // A fresh listener is created here when none exists, because
                    // InitDriverEventListener returns early with no network or no signed-in user.
                    driverEventListener.UpdateDriverDrugDetectionUrl(CurrentDriverModel);
                    // Shown as soon as UpdateDriverDrugDetectionUrl returns. The dialog itself
                    // does not depend on how that write ends.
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
        /// The local builder is Android.App's and shadows the AndroidX alert field, so this dialog
        /// does not touch the progress dialog state. It has one button, placed as the negative
        /// button. Tapping it leaves the screen. Dismissing the dialog any other way keeps the user
        /// here.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            Android.App.AlertDialog.Builder alert;
            String continueUploadingText = this.Resources.GetString(Resource.String.okButtonText);
            String alertTitle = this.Resources.GetString(Resource.String.update_alert_title);
            String alertMessage = this.Resources.GetString(Resource.String.update_alert_message);
            try
            {
                alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(alertTitle);
                alert.SetMessage(alertMessage);

                //Set a negative button 
                alert.SetNegativeButton(continueUploadingText, (senderAlert, args) =>
                {
                    StartUploadDocumentActivity();
                    alert.Dispose();
                });

                Android.App.Dialog dialog = alert.Create();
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

        /// <summary>
        /// The network is checked only here before saving. UploadImagesToStorage does not call the
        /// storage upload; it goes straight to SaveDriverInfo or back.
        /// </summary>
        private void UploadDocDriverDrugDetectionSubmit_Click(object sender, EventArgs e)
        {
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.ErrorTitle), Resources.GetString(Resource.String.ErrorForNetworkConnection));
                return;
            }
            UploadImagesToStorage();
        }
        private void UploadImagesToStorage()
        {
            try
            {
                // Both must be set. For example, a screen that only shows a stored image from the
                // snapshot, with no new pick, navigates back without writing.
                if (driverDrugDetectionFileUploaded && driverDrugDetectionFilePath != null)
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

        /// <summary>
        /// The button and the image view open the same picker with the same request code.
        /// </summary>
        private void UploadDocDriverDrugDetectionBtn_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERDRUGDETECTION_IMAGE_REQUSET);
        }

        private void ImgUploadDocDriverDrugDetection_Click(object sender, EventArgs e)
        {
            ChooseImage(DRIVERDRUGDETECTION_IMAGE_REQUSET);
        }

        /// <summary>
        /// Leaves without saving; a picked but unsubmitted image is dropped.
        /// </summary>
        private void ImgUploadDocDriverDrugDetectionNavigationBackBtn_Click(object sender, EventArgs e)
        {
            StartUploadDocumentActivity();
        }

        /// <summary>
        /// Finish after StartActivity removes this screen from the back stack, so returning from
        /// the document list does not show it again.
        /// </summary>
        private void StartUploadDocumentActivity()
        {
            StartActivity(typeof(ExpressUploadDocumentActivity));
            Finish();
        }

        /// <summary>
        /// Called from nearly every catch here. Its own failures are only reported with MethodName
        /// "ShowError", so an error while showing an error does not loop.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okButtonText = Resources.GetString(Resource.String.okButtonText);
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okButtonText, (senderAlert, args) =>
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

        /// <summary>
        /// Not cancelable, so only CloseProgressDialogue removes it. A second call before closing
        /// replaces both fields, and only the newest dialog can then be dismissed.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.expresscustomprogressbar);
            alert.SetCancelable(false);
            alertDialog = alert.Show();
        }
        /// <summary>
        /// alert and alertDialog are set together in ShowProgressDialogue, so checking alert also
        /// covers alertDialog. Clearing both makes repeat calls do nothing, as when SaveDriverInfo
        /// runs right after the download-URL handler has already closed the dialog.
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
        #endregion
    }
}
