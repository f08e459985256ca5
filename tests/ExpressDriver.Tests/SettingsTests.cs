/*
 * Drives a signed-in driver through the settings area and the profile editor, then checks the
 * rendered screens and what reaches the auth and database services. Each test starts a fresh
 * device through TestDevice, taps its way to a screen with text commands, and reads results from
 * three places: the screen text, the log for mailed or texted codes, and the driver record under
 * zenvira/drivers/drv1. AtSettings chooses the sign-in method the record claims before opening
 * settings. Record reads the whole record or one field of it, and LastCode pulls the newest SMS
 * code out of the log.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Firebase.Auth;
using Firebase.Database;
using StandIn;
using Xunit;

namespace ExpressDriver.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Signs in with a record whose signinMethod value is swapped for method, then opens
        /// settings from the main screen. The replace matches only the quoted value "Email", not
        /// the lowercase "email" key, so the default leaves the record unchanged while "Google"
        /// makes the driver look like a Google sign-in.
        /// </summary>
        private static Device AtSettings(string method = "Email")
        {
            var device = TestDevice.SignedIn(TestDevice.DriverRecord.Replace("\"Email\"", "\"" + method + "\""));
            device.Do("tap btnMainSettings");
            return device;
        }

        private static string Record(Device device, string path = "") => device.Service<DatabaseServer>().Json("zenvira/drivers/drv1" + path);

        /// <summary>
        /// Takes the newest log line that mentions a verification code and returns its last six
        /// digits, so after a resend the latest code wins. Last throws if no such line has been
        /// logged, and a line not ending in six digits yields an empty string.
        /// </summary>
        private static string LastCode(Device device) => Regex.Match(device.LogLines.Last(l => l.Contains("verification code is")), @"(\d{6})$").Value;

        [Fact]
        public void SettingsOffersEmailAndPasswordChangesOnlyToEmailDriversAndOpensItsScreens()
        {
            // A Google-method driver gets neither the e-mail nor the password option, since both
            // depend on the signinMethod stored in the record.
            var screen = AtSettings("Google").Do("screen");
            Assert.DoesNotContain("btnSettingsChangeEmail", screen);
            Assert.DoesNotContain("btnSettingsChangePassword", screen);

            var device = AtSettings();
            screen = device.Do("screen");
            Assert.Contains("btnSettingsChangeEmail", screen);
            Assert.Contains("btnSettingsChangePassword", screen);
            // Each tuple names a settings button, the back button on the screen it opens and that
            // screen's activity. Every back tap must return to settings before the next button is
            // tried.
            foreach (var (button, back, screenName) in new[] {
                ("btnSettingsChangePassword", "changePasswordBackBtn", "ExpressChangePasswordActivity"),
                ("btnSettingsChangeEmail", "changeEmailBackBtn", "ExpressChangeEmailActivity"),
                ("btnSettingsUpdateMobile", "imgChangeMobileNoBackBtn", "ExpressChangeMobileNoActivity"),
                ("btnSettingscontactus", "contactusBackBtn", "ExpressContactusActivity"),
                ("btnSettingsUpdateDocument", "uploadDocBackBtn", "ExpressUploadDocumentActivity") })
            {
                Assert.Contains("[" + screenName + "]", device.Do("tap " + button));
                Assert.Contains("[ExpressSettingsActivity]", device.Do("tap " + back));
            }
            Assert.Contains("[MainActivity]", device.Do("tap settingsBackBtn"));
        }

        [Fact]
        public void ChangePasswordNeedsTheCurrentOneAndThenSignsInWithTheNewOne()
        {
            var device = AtSettings();
            device.Do("tap btnSettingsChangePassword");
            device.Do("type txtChangePasswordCurrentPassword secret1");
            device.Do("type txtChangePasswordNewPassword NewSecret1#");
            device.Do("type txtChangePasswordConfirmPassword NewSecret1#");
            // Even with matching new and confirm entries, NewSecret1# draws this resource's error
            // text, while NewSecret12# below is accepted.
            Assert.Contains("error \"" + device.Str("label_error_message_validate_password_notmatch") + "\"", device.Do("tap btnChangePasswordSave"));

            device.Do("type txtChangePasswordNewPassword NewSecret12#");
            device.Do("type txtChangePasswordConfirmPassword NewSecret12#");
            // A wrong current password passes the form and is refused by the auth service, whose
            // message appears in a dialog that must be dismissed with Ok.
            device.Do("type txtChangePasswordCurrentPassword wrong11");
            Assert.Contains("The password is invalid", device.Do("tap btnChangePasswordSave"));
            device.Do("tap Ok");

            device.Do("type txtChangePasswordCurrentPassword secret1");
            // Only the correct current password leads to the success dialog; its Ok returns to
            // settings and the auth account then holds the new password.
            Assert.Contains("[dialog: " + device.Str("label_success_update_title"), device.Do("tap btnChangePasswordSave"));
            Assert.Contains("[ExpressSettingsActivity]", device.Do("tap Ok"));
            Assert.Equal("NewSecret12#", device.Service<AuthServer>().FindByEmail("driver@example.com").Password);
        }

        [Fact]
        public void ChangeEmailUpdatesAuthAndTheRecordThenAsksToSignInAgain()
        {
            var device = AtSettings();
            device.Do("tap btnSettingsChangeEmail");
            device.Do("type txtChangeEmailPassword secret1");
            device.Do("type txtChangeEmailNewEmail new-mail");
            // An address without an at-sign is refused with the enter_email_prompt error on the
            // field.
            Assert.Contains("error \"" + device.Str("enter_email_prompt") + "\"", device.Do("tap btnChangeEmailSave"));

            device.Do("type txtChangeEmailNewEmail sam.new@example.com");
            device.Do("tap btnChangeEmailSave");
            // After the save, the dialog's Ok sends the driver back to the login screen, and both
            // the auth account and the record's email field carry the new address.
            Assert.Contains("[ExpressLoginActivity]", device.Do("tap Ok"));
            Assert.Equal("\"sam.new@example.com\"", Record(device, "/email"));
            Assert.NotNull(device.Service<AuthServer>().FindByEmail("sam.new@example.com"));
        }

        [Fact]
        public void ChangeMobileVerifiesTheNewNumberBySmsBeforeSavingIt()
        {
            var device = AtSettings();
            var screen = device.Do("tap btnSettingsUpdateMobile");
            // The current number is shown without its dial code: it is the digits after the dot in
            // the record's phone value "+20.1001234567".
            Assert.Contains("txtChangeMobileNumberOldNumber \"1001234567\"", screen);

            device.Do("type txtChangeMobileNumber 12");
            // Two digits are refused on the form with invalid_phone_detail.
            Assert.Contains("error \"" + device.Str("invalid_phone_detail") + "\"", device.Do("tap changeMobileSubmitPhoneBtn"));

            device.Do("type txtChangeMobileNumber 1112223334");
            // The first tap of this submit button sends the code, and the SMS log shows the full
            // number as +20 followed by the ten typed digits. Later taps of the same button check
            // the typed code instead.
            Assert.Contains("to +201112223334: your verification code is", device.Do("tap changeMobileSubmitPhoneBtn"));
            device.Do("tap changeMobileResendOTPCodeBtn");
            // An all-zero code is refused by the auth service with its invalid-credential message
            // in a dialog. LastCode below then reads the code that the resend produced.
            device.Do("type txtChangeMobileOTPToken 000000");
            Assert.Contains("verification code used to create the phone auth credential is invalid", device.Do("tap changeMobileSubmitPhoneBtn"));
            device.Do("tap Ok");

            device.Do("type txtChangeMobileOTPToken " + LastCode(device));
            device.Do("tap changeMobileSubmitPhoneBtn");
            // After a correct code the auth account gets the new number, and the record stores it
            // twice: phone keeps a dot between dial code and local digits, phoneno has none.
            Assert.Equal("+201112223334", device.Service<AuthServer>().FindByEmail("driver@example.com").Phone);
            Assert.Contains("\"phone\":\"+20.1112223334\"", Record(device));
            Assert.Contains("\"phoneno\":\"+201112223334\"", Record(device));
        }

        [Fact]
        public void ContactUsListsTheContactsSendsTheFeedbackMailAndShowsARefusal()
        {
            var device = AtSettings();
            // Seeds one contact under zenvira/admin/contactus so the contact list has an entry to
            // show.
            device.Do("db set zenvira/admin/contactus/c1 {\"fullname\":\"Support Desk\",\"email\":\"support@company.example\",\"phone\":\"+20.100000000\"}");
            Assert.Contains("txtViewName \"Support Desk\"", device.Do("tap btnSettingscontactus"));

            device.Do("type txtContactusfeedback The app works well");
            var screen = device.Do("tap btnContactusSendFeedBack");
            Assert.Contains(device.Str("info_contactus_feedback_sendok"), screen);
            // A successful send produces a mail whose text carries the driver's full name, the
            // driver's e-mail and the typed feedback. Dismissing the success dialog clears the
            // feedback box.
            Assert.Contains("I/SendGrid: mail from support@mailbox.example to support@mailbox.example: Customer Service - Sam Driver | From: driver@example.com / The app works well", screen);
            device.Do("tap Ok");
            Assert.DoesNotContain("The app works well", device.Do("screen"));

            // With the mail account's credits at zero the send fails, and the error dialog shows
            // the service's message. Unlike a success, the typed feedback stays in the box.
            device.SendGrid.Credits = 0;
            device.Do("type txtContactusfeedback Again");
            screen = device.Do("tap btnContactusSendFeedBack");
            Assert.Contains("message: Maximum credits exceeded (401)", screen);
            device.Do("tap Ok");
            Assert.Contains("txtContactusfeedback \"Again\"", device.Do("screen"));

            // Once that package is installed, the contact button opens a VIEW intent aimed at it
            // with a send link.
            device.Do("install com.whatsapp");
            Assert.Contains("intent: android.intent.action.VIEW package=com.whatsapp data=https://api.whatsapp.com/send?phone=15550100000&text=", device.Do("tap btnContactusContactusViaWhatsup"));
        }

        /// <summary>
        /// One tuple per document screen: the menu button that opens it, the image pick button, the
        /// submit button, the record field that receives the image, and the string resource that
        /// labels the button dismissing its result dialog. That resource differs from screen to
        /// screen.
        /// </summary>
        private static readonly (string menu, string pick, string submit, string field, string ok)[] DocumentScreens = {
            ("btnUploadDocDriverId", "uploadDocDriverIdFrontBtn", "uploadDocDriverIdSubmit", "driverIDCardFrontUrl", "common_OK"),
            ("btnUploadDocDriverLicense", "uploadDocDriverLicenseBackBtn", "uploadDocDriverLicenseSubmit", "driverLicenseCardBackUrl", "dialog_button_ok"),
            ("btnUploadDocCarLicense", "uploadDocCarLicenseFrontBtn", "uploadDocCarLicenseSubmit", "carLicenseCardFrontUrl", "app_general_neutralBtnText"),
            ("btnUploadDocCarTechanicalValidaty", "btnUploadCarTechnicalValidity", "btnUploadCarTechnicalValiditySubmit", "carTechnicalValidityUrl", "cancel"),
            ("btnUploadDocDriverDrugDetection", "uploadDocDriverDrugDetectionBtn", "uploadDocDriverDrugDetectionSubmit", "driverDrugDetectionUrl", "okButtonText"),
            ("btnUploadCarPhoto", "uploadDocCarPhotoBtn", "uploadDocCarPhotoSubmit", "carUrl", "cancel") };

        [Fact]
        public void EachDocumentScreenPreviewsAPickedImageAndSubmitsItsField()
        {
            var device = AtSettings();
            device.Do("tap btnSettingsUpdateDocument");
            foreach (var (menu, pick, submit, field, ok) in DocumentScreens)
            {
                device.Do("tap " + menu);
                device.Do("tap " + pick);
                // Answering the pick with photo.png previews a 4x3 bitmap. Submit then writes the
                // field, whose value must begin with "/9j/", the base64 start of JPEG data.
                Assert.Contains("shows bitmap 4x3", device.Do("result photo.png"));
                Assert.Contains("[dialog", device.Do("tap " + submit));
                Assert.Matches("\"" + field + "\":\"/9j/", Record(device));
                // Tapping the button labelled with this screen's string returns to the upload
                // menu, ready for the next tuple.
                Assert.Contains("[ExpressUploadDocumentActivity]", device.Do("tap " + device.Str(ok)));
            }

            // Reopening the first screen still shows the 4x3 image submitted earlier.
            device.Do("tap btnUploadDocDriverId");
            Assert.Contains("imgUploadDocDriverIdFront shows bitmap 4x3", device.Do("screen"));
        }

        [Fact]
        public void ADocumentPickedWhileTheDriverRecordIsMissingIsStillSaved()
        {
            var device = AtSettings();
            device.Do("tap btnSettingsUpdateDocument");
            foreach (var (menu, pick, submit, field, ok) in DocumentScreens)
            {
                // Deleting the whole record before each screen makes the submit write into a
                // missing node. No null-reference text may appear, and the anchored pattern
                // requires the field to be the first key of the new record.
                device.Do("db set zenvira/drivers/drv1 null");
                device.Do("tap " + menu);
                device.Do("tap " + pick);
                device.Do("result photo.png");
                Assert.DoesNotContain("Object reference", device.Do("tap " + submit));
                Assert.Matches("^{\"" + field + "\":\"/9j/", Record(device));
                device.Do("tap " + device.Str(ok));
            }
        }

        [Fact]
        public void AfterACountryChangeTheNewDialCodeIsVerifiedAndTypedLettersFindTheNewCountrysState()
        {
            // Replacing the closing brace appends countryCode EG and state C, so the profile opens
            // with Cairo as the selected state.
            var device = TestDevice.SignedIn(TestDevice.DriverRecord.Replace("}", ",\"countryCode\":\"EG\",\"state\":\"C\"}"));
            Assert.Contains("dropEditProfileStates \"Cairo\"", device.Do("tap btnMainUpdateProfile"));
            device.Do("tap imgEditPrfileCountryImageBtn");
            device.Do("country JO");
            // After the switch to JO, typing "Ir" filters the new country's state list, and
            // selecting entry 0 picks the match.
            Assert.Contains("\"Irbid\"", device.Do("type dropEditProfileStates Ir"));
            device.Do("select dropEditProfileStates 0");
            // The local digits are unchanged but the dial code changed, so submit asks for
            // verification first. Until then the stored phone keeps the old dial code.
            Assert.Contains("layoutEditProfileVerifyMobileNoMain", device.Do("tap btnEditProfileSubmitBtn"));
            Assert.Equal("\"+20.1001234567\"", Record(device, "/phone"));

            device.Do("type txtEditProfileVerfiyMobileOTPToken " + LastCode(device));
            device.Do("tap editProfileSubmitPhoneBtn");
            // Only after the code is accepted are the state key IR and the +962 phone saved.
            // birthDate stays absent because no date was picked.
            Assert.Equal("\"IR\"", Record(device, "/state"));
            Assert.Equal("\"+962.1001234567\"", Record(device, "/phone"));
            Assert.Null(Record(device, "/birthDate"));
        }

        [Fact]
        public void UpdateProfileSavesTheFormAndVerifiesAChangedMobileFirst()
        {
            var device = TestDevice.SignedIn();
            var screen = device.Do("tap btnMainUpdateProfile");
            Assert.Contains("txtEditPrfileFullName \"Sam Driver\"", screen);
            Assert.Contains("txtEditPrfileMobileNumber \"1001234567\"", screen);

            device.Do("tap imgEditPrfileProfileImage");
            Assert.Contains("imgEditPrfileProfileImage shows bitmap 4x3", device.Do("result photo.png"));
            device.Do("tap imgEditPrfileCountryImageBtn");
            device.Do("country JO");
            Assert.Contains("Amman", device.Do("select dropEditProfileStates 1"));
            device.Do("tap txtEditPrfileDateofBirthImgBtn");
            device.Do("date 1991-02-03");
            device.Do("type txtEditPrfileFullName Sam");
            // A three-letter full name fails the length rule, so nothing is saved yet.
            Assert.Contains("error \"" + device.Str("text_error_fullname_length") + "\"", device.Do("tap btnEditProfileSubmitBtn"));

            device.Do("type txtEditPrfileFullName Samuel Driver");
            // A changed mobile number makes submit open the verify panel instead of saving. The
            // form is saved once the SMS code is accepted, and main is shown again.
            device.Do("type txtEditPrfileMobileNumber 791234567");
            Assert.Contains("layoutEditProfileVerifyMobileNoMain", device.Do("tap btnEditProfileSubmitBtn"));
            device.Do("type txtEditProfileVerfiyMobileOTPToken " + LastCode(device));
            Assert.Contains("[MainActivity]", device.Do("tap editProfileSubmitPhoneBtn"));

            var record = Record(device);
            // Every picked value reaches the record: the name, the phone as dial code, dot and
            // local number, the country, the date as yyyy-MM-dd, and the profile image as base64
            // JPEG data.
            foreach (var field in new[] { "\"fullname\":\"Samuel Driver\"", "\"phone\":\"+962.791234567\"", "\"countryCode\":\"JO\"", "\"birthDate\":\"1991-02-03\"", "\"profileUrl\":\"/9j/" })
            {
                Assert.Contains(field, record);
            }
            // The saved full name is also copied into the userinfo preferences.
            Assert.Equal("Samuel Driver", device.Preferences("userinfo")["fullname"]);
        }
    }
}
