/*
 * Screen where a driver picks photos of the front and back of their ID card, previews them and
 * saves them to the driver's record. OnCreate binds the views, gets the Firebase handles and, when
 * online with a signed-in user, subscribes to the driver record so stored images (kept as base64
 * text) are decoded into the two previews. Picking an image goes through a system chooser. The
 * request code brought back to OnActivityResult decides which side the decoded bitmap and its
 * base64 copy belong to. Submit copies the picked sides into the driver model, hands it to
 * DriverDetailEventListener.UpdateDriverId, confirms, then returns to
 * ExpressUploadDocumentActivity. Separate public methods can push a file to Firebase Storage and
 * fetch its download URL, ending in the same save step.
 */
namespace ExpressDriver.Activities
{
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.Gms.Tasks;
    using Android.Graphics;
    using Android.Net;
    using Android.OS;
    using Android.Provider;
    using Android.Runtime;
    using Android.Widget;
    using AndroidX.AppCompat.App;
    using Firebase.Auth;
    using Firebase.Database;
    using Firebase.Storage;
    using Google.Android.Material.Snackbar;
    using ExpressDriver.DataModels;
    using ExpressDriver.EventListeners;
    using ExpressDriver.Helpers;
    using Uri = Android.Net.Uri;
    using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

    /// <summary>
    /// NoHistory is false, so the screen stays on the back stack until StartUploadDocumentActivity
    /// finishes it.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUploadDocDriverIdActivity : AppCompatActivity
    {
        #region Constants
        /// <summary>
        /// The {0} slot receives the exception message, or nothing when the listener error is null.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        #endregion Constants

        #region Variables
        /// <summary>
        /// Read in OnCreate after the base call; a failure before that leaves it null, so the
        /// OnCreate error dialog has no title.
        /// </summary>
        private string errorTitle;
        private ImageView imgUploadDocDriverIdBackBtn;
        private ImageView imgUploadDocDriverIdFront;
        private ImageView imgUploadDocDriverIdBack;
        private Button uploadDocDriverIdFrontBtn;
        private Button uploadDocDriverIdDriverIDBackBtn;
        private Button uploadDocDriverIdSubmit;
        private LinearLayout layoutUploadDocDriverIdRootView;
        private FirebaseStorage storage;
        private StorageReference storageRef;
        private FirebaseAuth firebaseAuth;
        private FirebaseDatabase firebaseDatabase;
        private FirebaseUser currentUser;
        private DriverModel CurrentDriverModel = null;
        private DriverDetailEventListener driverEventListener;
        /// <summary>
        /// Both request codes only need to differ from each other; OnActivityResult compares
        /// against them to route the result to the front or back side.
        /// </summary>
        private const int DRIVERIDFRONT_IMAGE_REQUSET = 2002;
        private const int DRIVERIDBACK_IMAGE_REQUSET = 2003;
        private Uri driverIDFrontFilePath = null;
        private Uri driverIDBackFilePath = null;
        /// <summary>
        /// Set only when a picked image decoded into a bitmap; it does not mean a Storage upload
        /// happened. SaveDriverInfoToDB requires it before copying the base64 copy.
        /// </summary>
        private bool driverIDFrontFileUploaded = false;
        /// <summary>
        /// Set only by the Storage download-URL step for the front image.
        /// </summary>
        private bool driverIDFrontFileSaved = false;
        private bool driverIDBackFileUploaded = false;
        private bool driverIDBackFileSaved = false;
        /// <summary>
        /// Holds the download URL text from the Storage path; the database save uses the base64
        /// fields instead.
        /// </summary>
        private string driverIDFrontFileDownloadUrl = null;
        private string driverIDBackFileDownloadUrl = null;
        /// <summary>
        /// Base64 of the decoded front bitmap, written into the model's DriverIDCardFrontUrl on
        /// save.
        /// </summary>
        private string driverIDFrontFileBase64 = null;
        private string driverIDBackFileBase64 = null;
        /// <summary>
        /// The builder and the dialog are set together in ShowProgressDialogue and cleared together
        /// in CloseProgressDialogue.
        /// </summary>
        private AlertDialog.Builder alert;
        private AlertDialog alertDialog;
        #endregion Variables

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Add throws on a duplicate key, so the guard keeps a re-created activity from
                // failing here; the dictionary is shared by every later error report.
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("ClassName"))
                {
                    this.errorProperties.Add("ClassName", "ExpressUploadDocDriverIdActivity");
                }
                this.errorTitle = Resources.GetString(Resource.String.app_error_title);

                // The layout must be set before ConnectUIControl, because FindViewById searches
                // the current content view and would return null otherwise.
                SetContentView(Resource.Layout.upload_driverid_document);

                ConnectUIControl();
                // Runs before InitDriverEventListener, which needs currentUser filled in here.
                InitializeFirebase();
                InitDriverEventListener();
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "OnCreate";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        /// <summary>
        /// To Connect UI Control
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                // The root layout is the anchor for every Snackbar this screen shows.
                this.layoutUploadDocDriverIdRootView = FindViewById<LinearLayout>(Resource.Id.layoutUploadDocDriverId);
                this.imgUploadDocDriverIdBackBtn = FindViewById<ImageView>(Resource.Id.imgUploadDocDriverIdBackBtn);
                // The header back icon leaves without saving.
                this.imgUploadDocDriverIdBackBtn.Click += ImgUploadDocDriverIdBackBtn_Click;
                this.imgUploadDocDriverIdFront = FindViewById<ImageView>(Resource.Id.imgUploadDocDriverIdFront);
                // Tapping a preview and tapping its side's button both open the chooser with the
                // same request code.
                this.imgUploadDocDriverIdFront.Click += ImgUploadDocDriverIdFront_Click;
                this.imgUploadDocDriverIdBack = FindViewById<ImageView>(Resource.Id.imgUploadDocDriverIdBack);
                this.imgUploadDocDriverIdBack.Click += ImgUploadDocDriverIdBack_Click;
                this.uploadDocDriverIdFrontBtn = FindViewById<Button>(Resource.Id.uploadDocDriverIdFrontBtn);
                this.uploadDocDriverIdFrontBtn.Click += UploadDocDriverIdFrontBtn_Click;
                this.uploadDocDriverIdDriverIDBackBtn = FindViewById<Button>(Resource.Id.uploadDocDriverIdDriverIDBackBtn);
                this.uploadDocDriverIdDriverIDBackBtn.Click += UploadDocDriverIdDriverIDBackBtn_Click;
                this.uploadDocDriverIdSubmit = FindViewById<Button>(Resource.Id.uploadDocDriverIdSubmit);
                this.uploadDocDriverIdSubmit.Click += UploadDocDriverIdSubmit_Click;
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "ConnectUIControl";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void InitializeFirebase()
        {
            try
            {
                // The database handle comes from AppDataHelper, while auth and storage use their
                // shared instances.
                this.firebaseDatabase = AppDataHelper.GetDatabase();
                this.firebaseAuth = FirebaseAuth.Instance;
                this.currentUser = this.firebaseAuth.CurrentUser;
                this.storage = FirebaseStorage.Instance;
                // Storage objects for uploads are built beneath this bucket root as
                // <uid>/images/<side folder>/<image id>.
                this.storageRef = this.storage.GetReferenceFromUrl("gs://driver-app.example");
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                // Unlike the other handlers, this report sends no properties.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// To Connect the firebase db.
        /// </summary>
        private void InitDriverEventListener()
        {
            // When offline, no listener is created and stored images are not shown;
            // SaveDriverInfoToDB later creates a listener on demand.
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.app_error_title), Resources.GetString(Resource.String.No_Internet_Connection));
                return;
            }
            // With no signed-in user nothing is subscribed and CurrentDriverModel stays null.
            if (this.currentUser != null)
            {
                this.driverEventListener = new DriverDetailEventListener();
                this.driverEventListener.DataChange += this.DriverEventListener_DataChange;
                this.driverEventListener.Cancelled += this.DriverEventListener_Cancelled;
                this.driverEventListener.Create(this.currentUser.Uid, false);
            }
        }

        /// <summary>
        /// Stored image fields hold base64 text, so they are decoded rather than loaded as URLs. An
        /// empty field or a failed decode leaves that preview as it was. A later change event
        /// overwrites any preview picked but not yet submitted.
        /// </summary>
        private void SetUIFromModel()
        {
            // One variable serves both sides; each assignment replaces the previous bitmap before
            // use.
            Bitmap imageBitmap = null;
            if (this.CurrentDriverModel != null)
            {
                if (!string.IsNullOrEmpty(this.CurrentDriverModel.DriverIDCardFrontUrl))
                {
                    imageBitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.DriverIDCardFrontUrl);
                    if (imageBitmap != null)
                    {
                        this.imgUploadDocDriverIdFront.SetImageBitmap(imageBitmap);
                    }
                }
                if (!string.IsNullOrEmpty(this.CurrentDriverModel.DriverIDCardBackUrl))
                {
                    imageBitmap = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.DriverIDCardBackUrl);
                    if (imageBitmap != null)
                    {
                        this.imgUploadDocDriverIdBack.SetImageBitmap(imageBitmap);
                    }
                }
            }
        }

        private void DriverEventListener_Cancelled(object sender, System.EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener eventListener = sender as DriverDetailEventListener;
                // The null-conditional keeps a missing error object from throwing; the message
                // then shows the template with an empty detail.
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, eventListener.Error?.Message));
            }
        }

        private void DriverEventListener_DataChange(object sender, System.EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener eventListener = sender as DriverDetailEventListener;
                    // A null value or a node without children leaves CurrentDriverModel unchanged,
                    // possibly null, which SaveDriverInfoToDB handles by building a minimal model.
                    if (eventListener.Snapshot.Value != null)
                    {
                        if (eventListener.Snapshot.HasChildren)
                        {
                            DataSnapshot driverSnapshot = eventListener.Snapshot;
                            // The model is rebuilt from the whole snapshot on every change,
                            // replacing any earlier model, including one built locally in
                            // SaveDriverInfoToDB.
                            DriverModel model = new DriverModel(driverSnapshot);

                            this.CurrentDriverModel = model;
                            SetUIFromModel();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "DriverEventListener_DataChange";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void ChooseImage(int requestId)
        {
            try
            {
                var chooserTitle = Resources.GetString(Resource.String.Choose_image);
                var imageIntent = new Intent();
                imageIntent.SetType("image/*");
                imageIntent.SetAction(Intent.ActionGetContent);
                // The request id comes back unchanged in OnActivityResult and is the only thing
                // telling which side the image is for.
                this.StartActivityForResult(Intent.CreateChooser(imageIntent, chooserTitle), requestId);
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Bitmap imageBitmap = null;
            try
            {
                // The base call runs first so fragments hosted here still receive their results.
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled pick or an empty intent falls through both branches and keeps the
                // earlier pick for that side.
                if (requestCode == DRIVERIDFRONT_IMAGE_REQUSET && resultCode == Result.Ok &&
                    data != null && data.Data != null)
                {
                    // The URI is kept even if decoding fails; the flag and base64 are set only for
                    // a usable bitmap.
                    this.driverIDFrontFilePath = data.Data;
                    imageBitmap = GetBitmap(this.driverIDFrontFilePath, requestCode);
                    if (imageBitmap != null)
                    {
                        this.imgUploadDocDriverIdFront.SetImageBitmap(imageBitmap);
                        this.driverIDFrontFileUploaded = true;
                        // Encoding happens now, so submit needs no further access to the content
                        // URI.
                        this.driverIDFrontFileBase64 = UtilityHelper.ConvertImageToBase64(imageBitmap);
                    }
                }
                else if (requestCode == DRIVERIDBACK_IMAGE_REQUSET && resultCode == Result.Ok &&
                    data != null && data.Data != null)
                {
                    this.driverIDBackFilePath = data.Data;
                    imageBitmap = GetBitmap(this.driverIDBackFilePath, requestCode);
                    if (imageBitmap != null)
                    {
                        this.imgUploadDocDriverIdBack.SetImageBitmap(imageBitmap);
                        this.driverIDBackFileUploaded = true;
                        this.driverIDBackFileBase64 = UtilityHelper.ConvertImageToBase64(imageBitmap);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "OnActivityResult";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        /// <summary>
        /// Returns null when decoding fails with an IOException; any other exception reaches
        /// OnActivityResult's catch.
        /// </summary>
        private Bitmap GetBitmap(Uri imagePath, int requestCode)
        {
            Bitmap value = null;
            try
            {
                // API 29 and later decode through ImageDecoder; older devices use
                // MediaStore.Images.Media.GetBitmap, which was deprecated at that level.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    ImageDecoder.Source source = ImageDecoder.CreateSource(this.ContentResolver, imagePath);
                    value = ImageDecoder.DecodeBitmap(source);
                }
                else
                {
                    value = MediaStore.Images.Media.GetBitmap(this.ContentResolver, imagePath);
                }
            }
            catch (System.IO.IOException ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    // The request code is stored under the key resultCode and never removed, so
                    // later reports from other methods also carry it.
                    this.errorProperties["resultCode"] = requestCode.ToString();
                }
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "GetBitmap";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
            return value;
        }

        /// <summary>
        /// Chains two Storage tasks for the front image: PutFile, then GetDownloadUrl on success,
        /// then SaveDriverInfo. The progress dialog opens before PutFile and closes on upload
        /// failure, on a download URL, or in the catch. The listener objects are fields shared by
        /// every call.
        /// </summary>
        public void UploadDriverIDFrontImageToStore(Uri filePath)
        {
            try
            {
                var db_children = string.Empty;
                // With no signed-in user, CurrentUser is null and reading Uid throws, so control
                // goes to the catch, whose CloseProgressDialogue does nothing because no dialog
                // was opened.
                if (this.firebaseAuth != null && !(string.IsNullOrEmpty(this.firebaseAuth.CurrentUser.Uid)))
                {
                    string oldImageUrl = null;
                    if (this.CurrentDriverModel != null && !string.IsNullOrEmpty(this.CurrentDriverModel.DriverIDCardFrontUrl))
                    {
                        oldImageUrl = this.CurrentDriverModel.DriverIDCardFrontUrl;
                    }

                    db_children = this.firebaseAuth.CurrentUser.Uid;
                    StorageReference imagesRef = this.storageRef.Child(db_children);
                    // The image id is derived by UtilityHelper from the currently stored front
                    // value, or from null when none is stored.
                    var imageUID = UtilityHelper.GetImageUID(oldImageUrl);
                    StorageReference imageRef = imagesRef.Child("images/DriverIDFrontImage/" + imageUID);
                    ShowProgressDialogue();
                    imageRef.PutFile(filePath).AddOnFailureListener(this.driverIDFrontImageCompletionListener).AddOnSuccessListener(this.driverIDFrontImageCompletionListener);
                    // Handlers are attached after the task is started; the download URL is
                    // requested only once the upload reports success.
                    this.driverIDFrontImageCompletionListener.Successful += (object o, System.EventArgs g) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(this.driverIDFrontImageDownLoadUrlListener);
                        }
                    };
                    this.driverIDFrontImageCompletionListener.Failure += (object w, System.EventArgs r) =>
                    {
                        CloseProgressDialogue();
                        // A failed upload only shows a Snackbar; flags and the saved model are
                        // left untouched.
                        Snackbar.Make(this.layoutUploadDocDriverIdRootView, this.Resources.GetString(Resource.String.app_error_msg_file_upload_drivid_front), Snackbar.LengthShort).Show();
                    };
                    this.driverIDFrontImageDownLoadUrlListener.Successful += (object o, System.EventArgs g) =>
                    {
                        CloseProgressDialogue();
                        // A null result skips the save, so the flag stays false and the snackbar
                        // is not shown.
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            this.driverIDFrontFileSaved = true;
                            this.driverIDFrontFileDownloadUrl = System.Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutUploadDocDriverIdRootView, this.Resources.GetString(Resource.String.app_file_upload_drivid_success), Snackbar.LengthShort).Show();
                            // The save step also closes the progress dialog; the dialog was
                            // already closed above, so that second close does nothing.
                            SaveDriverInfo();
                        }
                    };
                }
            }
            catch (System.Exception ex)
            {
                CloseProgressDialogue();
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirrors the front upload for the back image, using the DriverIDBackImage folder and the
        /// back listeners and messages.
        /// </summary>
        public void UploadDriverIDBackImageToStore(Uri filePath)
        {
            try
            {
                var db_children = string.Empty;
                if (this.firebaseAuth != null && !(string.IsNullOrEmpty(this.firebaseAuth.CurrentUser.Uid)))
                {
                    string oldImageUrl = null;
                    if (this.CurrentDriverModel != null && !string.IsNullOrEmpty(this.CurrentDriverModel.DriverIDCardBackUrl))
                    {
                        oldImageUrl = this.CurrentDriverModel.DriverIDCardBackUrl;
                    }
                    // Computing the image id before reading the uid does not change the path; the
                    // order has no effect here.
                    var imageUID = UtilityHelper.GetImageUID(oldImageUrl);
                    db_children = this.firebaseAuth.CurrentUser.Uid;
                    StorageReference imagesRef = this.storageRef.Child(db_children);
                    StorageReference imageRef = imagesRef.Child("images/DriverIDBackImage/" + imageUID);
                    ShowProgressDialogue();
                    imageRef.PutFile(filePath).AddOnFailureListener(this.driverIDBackImageCompletionListener).AddOnSuccessListener(this.driverIDBackImageCompletionListener);
                    this.driverIDBackImageCompletionListener.Successful += (object o, System.EventArgs g) =>
                    {
                        if (o is TaskCompletionListeners)
                        {
                            imageRef.GetDownloadUrl().AddOnSuccessListener(this.driverIDBackImageDownLoadUrlListener);
                        }
                    };
                    this.driverIDBackImageCompletionListener.Failure += (object w, System.EventArgs r) =>
                    {
                        CloseProgressDialogue();
                        Snackbar.Make(this.layoutUploadDocDriverIdRootView, this.Resources.GetString(Resource.String.app_error_msg_file_upload_drivid_back), Snackbar.LengthShort).Show();
                    };
                    this.driverIDBackImageDownLoadUrlListener.Successful += (object o, System.EventArgs g) =>
                    {
                        CloseProgressDialogue();
                        if (o is TaskCompletionListeners && (o as TaskCompletionListeners).successResult != null)
                        {
                            this.driverIDBackFileSaved = true;
                            this.driverIDBackFileDownloadUrl = System.Convert.ToString((o as TaskCompletionListeners).successResult);
                            Snackbar.Make(this.layoutUploadDocDriverIdRootView, this.Resources.GetString(Resource.String.app_file_upload_drivid_back_success), Snackbar.LengthShort).Show();
                            SaveDriverInfo();
                        }
                    };
                }
            }
            catch (System.Exception ex)
            {
                CloseProgressDialogue();
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Closing the dialog first means a dialog opened by a Storage upload is gone before the
        /// confirmation appears; on the submit path none is open and the close does nothing.
        /// </summary>
        private void SaveDriverInfo()
        {
            try
            {
                CloseProgressDialogue();
                this.SaveDriverInfoToDB();
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "SaveDriverInfo";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void SaveDriverInfoToDB()
        {
            try
            {
                if (this.firebaseAuth != null && !(string.IsNullOrEmpty(this.firebaseAuth.CurrentUser.Uid)))
                {
                    // Before the driver record has loaded, or when it has none, a model with just
                    // the uid carries the picked images; the update writes only non-empty sides.
                    if (this.CurrentDriverModel == null)
                    {
                        this.CurrentDriverModel = new DriverModel() { UID = this.firebaseAuth.CurrentUser.Uid };
                    }
                    // A side is written only when it was picked and encoded; otherwise the model
                    // keeps its loaded value, so a submit with nothing picked saves the model
                    // unchanged.
                    if (this.driverIDFrontFileUploaded && !string.IsNullOrEmpty(this.driverIDFrontFileBase64))
                    {
                        this.CurrentDriverModel.DriverIDCardFrontUrl = this.driverIDFrontFileBase64;
                    }
                    if (this.driverIDBackFileUploaded && !string.IsNullOrEmpty(this.driverIDBackFileBase64))
                    {
                        this.CurrentDriverModel.DriverIDCardBackUrl = this.driverIDBackFileBase64;
                    }
                    // Covers the offline start and the no-user start, where no listener was
                    // created in InitDriverEventListener.
                    if (this.driverEventListener == null)
                    {
                        this.driverEventListener = new DriverDetailEventListener();
                    }
                    this.driverEventListener.UpdateDriverId(this.CurrentDriverModel);
                    // The confirmation is shown as soon as UpdateDriverId returns; exceptions
                    // thrown by that call skip it and show an error instead.
                    ShowUpdateConfirmationDialog();
                }
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "SaveDriverInfoToDB";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        /// <summary>
        /// The strings are read before the try, so a missing resource throws to
        /// SaveDriverInfoToDB's catch instead of being handled here.
        /// </summary>
        private void ShowUpdateConfirmationDialog()
        {
            string negativeBtnText = this.Resources.GetString(Resource.String.common_OK);
            string title = this.Resources.GetString(Resource.String.driver_app_menu_documents_drivid);
            string message = this.Resources.GetString(Resource.String.common_driver_doc_update_success);
            try
            {
                // The framework AlertDialog builder is named in full here, while the short
                // AlertDialog name elsewhere refers to the AndroidX type.
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(message);
                alert.SetNegativeButton(negativeBtnText, (senderAlert, args) =>
                {
                    // OK is the only way forward and leaves this screen through
                    // StartUploadDocumentActivity, which finishes the activity.
                    StartUploadDocumentActivity();
                    alert.Dispose();
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }
            catch (System.Exception ex)
            {
                ShowError(this.errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "ShowUpdateConfirmationDialog";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void UploadDocDriverIdSubmit_Click(object sender, System.EventArgs e)
        {
            // The connectivity check runs before any model change, so an offline submit leaves the
            // picks in memory for a retry.
            if (!UtilityHelper.CheckInternetConnection(this.ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.app_error_title), Resources.GetString(Resource.String.No_Internet_Connection));
                return;
            }
            // Despite its name, this path makes no Storage upload; the picked images travel as
            // base64 in the model.
            this.UploadImagesToStorage();
        }

        private void UploadImagesToStorage()
        {
            try
            {
                // SaveDriverInfo and SaveDriverInfoToDB catch their own errors, so this handler
                // only sees what escapes their handlers.
                this.SaveDriverInfo();
            }
            catch (System.Exception ex)
            {
                ShowError("Error", string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "uploadImagesToStorage";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        private void UploadDocDriverIdDriverIDBackBtn_Click(object sender, System.EventArgs e)
        {
            this.ChooseImage(DRIVERIDBACK_IMAGE_REQUSET);
        }

        private void UploadDocDriverIdFrontBtn_Click(object sender, System.EventArgs e)
        {
            this.ChooseImage(DRIVERIDFRONT_IMAGE_REQUSET);
        }

        private void ImgUploadDocDriverIdBack_Click(object sender, System.EventArgs e)
        {
            this.ChooseImage(DRIVERIDBACK_IMAGE_REQUSET);
        }

        private void ImgUploadDocDriverIdFront_Click(object sender, System.EventArgs e)
        {
            this.ChooseImage(DRIVERIDFRONT_IMAGE_REQUSET);
        }

        private void ImgUploadDocDriverIdBackBtn_Click(object sender, System.EventArgs e)
        {
            // Leaves without saving; any picked but unsubmitted images are dropped with the
            // activity.
            this.StartUploadDocumentActivity();
        }

        private void StartUploadDocumentActivity()
        {
            // Finishing after the start removes this screen from the back stack, so Back on the
            // documents screen does not return here.
            base.StartActivity(typeof(ExpressUploadDocumentActivity));
            this.Finish();
        }

        /// <summary>
        /// To Show the error Message
        /// </summary>
        /// <param name="title"></param>
        /// <param name="errorMessage"></param>
        public void ShowError(string title, string errorMessage)
        {
            // Called from almost every catch block, so its own failures are only reported and
            // never rethrown.
            try
            {
                string negativeBtnText = Resources.GetString(Resource.String.common_OK);
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(negativeBtnText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                // Show on the builder creates and displays the dialog in one call.
                alert.Show();
            }
            catch (System.Exception ex)
            {
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "ShowError";
                }
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, this.errorProperties);
            }
        }

        /// <summary>
        /// For Progress Dialogue
        /// </summary>
        void ShowProgressDialogue()
        {
            this.alert = new AlertDialog.Builder(this);
            this.alert.SetView(Resource.Layout.progress_dialog);
            // Not cancelable, so only CloseProgressDialogue can dismiss it.
            this.alert.SetCancelable(false);

            this.alertDialog = this.alert.Show();
        }

        void CloseProgressDialogue()
        {
            // Checking the builder is enough because both fields are set and cleared together;
            // calling this with nothing shown does nothing.
            if (this.alert != null)
            {
                this.alertDialog.Dismiss();
                this.alertDialog = null;
                this.alert = null;
            }
        }

        #region Event Handler
        /// <summary>
        /// Created by a field initializer, so it already exists when OnCreate runs. Every handler
        /// sets "MethodName" to its own name before reporting, so each report names the method
        /// that failed.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// Upload-step listener for the front image; each Storage method attaches to its side's
        /// pair of these fields.
        /// </summary>
        private TaskCompletionListeners driverIDFrontImageCompletionListener = new TaskCompletionListeners();
        private TaskCompletionListeners driverIDFrontImageDownLoadUrlListener = new TaskCompletionListeners();
        private TaskCompletionListeners driverIDBackImageCompletionListener = new TaskCompletionListeners();
        private TaskCompletionListeners driverIDBackImageDownLoadUrlListener = new TaskCompletionListeners();
        #endregion Event Handler
    }
}
