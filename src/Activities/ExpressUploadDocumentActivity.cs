/*
 * Presents a menu of driver document uploads, with one button per document type and a back icon.
 * OnCreate loads the error title and layout, then ConnectUIControl binds each control to a
 * handler. Every handler starts one target activity and finishes this one, so the menu is not left
 * on the back stack. Setup failures are shown to the user through ShowError and sent to App Center
 * Crashes with errorProperties as context.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Microsoft.AppCenter.Crashes;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressUploadDocumentActivity : AppCompatActivity
    {
        /// <summary>
        /// Context sent with each tracked error. Each failure sets "MethodName" to the method it
        /// happened in.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        /// <summary>
        /// The {0} placeholder receives the exception message, so a message of "boom" appears at
        /// the end of the fixed sentence.
        /// </summary>
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Stays null until OnCreate reads it from resources.
        /// </summary>
        private string errorTitle;
        private Button btnUploadDocDriverId;
        private Button btnUploadDocDriverLicense;
        private Button btnUploadCarPhoto;
        private Button btnUploadDocCarLicense;
        private Button btnUploadDocCarTechanicalValidaty;
        private Button btnUploadDocDriverDrugDetection;
        private ImageView uploadDocBackBtn;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The ContainsKey guard stops Add from throwing on a duplicate key if this runs
                // more than once on the same instance.
                if (this.errorProperties != null && !this.errorProperties.ContainsKey("ClassName"))
                {
                    this.errorProperties.Add("ClassName", "ExpressUploadDocumentActivity");
                }
                // Read before the layout and control binding so that a failure in those steps can
                // use this title in its alert.
                this.errorTitle = this.Resources.GetString(Resource.String.message_platform_error);
                this.SetContentView(Resource.Layout.ExpressUploadDocumentLayout);
                // Needs the content view set first, because FindViewById searches the current
                // layout.
                this.ConnectUIControl();
            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    // The indexer overwrites any earlier value, so the dictionary always names the
                    // most recent failing method.
                    this.errorProperties["MethodName"] = "OnCreate";
                }
                Crashes.TrackError(ex, this.errorProperties);

            }
        }

        private void ConnectUIControl()
        {
            try
            {
                // Controls are bound in sequence, so an exception here skips every later control;
                // the catch below shows and reports it.
                this.uploadDocBackBtn = (ImageView)this.FindViewById(Resource.Id.uploadDocBackBtn);
                this.uploadDocBackBtn.Click += UploadDocBackBtn_Click;

                //btn
                this.btnUploadDocDriverId = (Button)this.FindViewById(Resource.Id.btnUploadDocDriverId);
                this.btnUploadDocDriverId.Click += BtnUploadDocDriverId_Click;
                this.btnUploadDocDriverLicense = (Button)this.FindViewById(Resource.Id.btnUploadDocDriverLicense);
                this.btnUploadDocDriverLicense.Click += BtnUploadDocDriverLicense_Click;
                this.btnUploadCarPhoto = (Button)this.FindViewById(Resource.Id.btnUploadCarPhoto);
                this.btnUploadCarPhoto.Click += BtnUploadCarPhoto_Click;
                this.btnUploadDocCarLicense = (Button)this.FindViewById(Resource.Id.btnUploadDocCarLicense);
                this.btnUploadDocCarLicense.Click += BtnUploadDocCarLicense_Click;
                this.btnUploadDocCarTechanicalValidaty = (Button)this.FindViewById(Resource.Id.btnUploadDocCarTechanicalValidaty);
                this.btnUploadDocCarTechanicalValidaty.Click += BtnUploadDocCarTechanicalValidaty_Click;
                this.btnUploadDocDriverDrugDetection = (Button)this.FindViewById(Resource.Id.btnUploadDocDriverDrugDetection);
                this.btnUploadDocDriverDrugDetection.Click += BtnUploadDocDriverDrugDetection_Click;


            }
            catch (Exception ex)
            {
                this.ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "ConnectUIControl";
                }
                Crashes.TrackError(ex, this.errorProperties);

            }


        }

        /// <summary>
        /// Shows a dialog with a single button that only closes it. If building or showing the
        /// dialog fails, the error is only reported, never shown, so this method does not call
        /// itself.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string okText = this.Resources.GetString(Resource.String.button_ok);
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                // Android dismisses the dialog on any button press, so the callback only disposes
                // the builder.
                alert.SetNegativeButton(okText, (senderAlert, args) =>
                {
                    alert.Dispose();
                });

                alert.Show();
            }

            catch (Exception ex)
            {
                if (this.errorProperties != null)
                {
                    this.errorProperties["MethodName"] = "ShowError";
                }
                Crashes.TrackError(ex, this.errorProperties);
            }

        }
        /// <summary>
        /// Finish removes this menu from the back stack, so pressing Back in the upload screen does
        /// not return here.
        /// </summary>
        private void BtnUploadDocDriverDrugDetection_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressUploadDocDriverDrugDetectionActivity));
            this.Finish();

        }
        private void BtnUploadDocCarTechanicalValidaty_Click(object sender, EventArgs e)
        {
            this.StartActivity(typeof(ExpressUploadDocCarTechnicalValidityActivity));
            this.Finish();

        }
        private void BtnUploadDocCarLicense_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressUploadDocCarLicenseActivity));
            this.Finish();

        }
        private void BtnUploadCarPhoto_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressUploadDocCarPhotoActivity));
            this.Finish();

        }
        private void BtnUploadDocDriverLicense_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressUploadDocDriverLicenseActivity));
            this.Finish();

        }
        private void BtnUploadDocDriverId_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressUploadDocDriverIdActivity));
            this.Finish();

        }
        /// <summary>
        /// Goes to settings explicitly instead of relying on the back stack, since this menu was
        /// reached without staying on it.
        /// </summary>
        private void UploadDocBackBtn_Click(object sender, EventArgs e)
        {

            this.StartActivity(typeof(ExpressSettingsActivity));
            this.Finish();

        }
    }
}
