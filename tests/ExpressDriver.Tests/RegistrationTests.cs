using System.Linq;
using System.Text.RegularExpressions;
using Firebase.Auth;
using Firebase.Database;
using StandIn;
using Xunit;

namespace ExpressDriver.Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// Launches the app, grants the permissions and taps Register, which leaves the device at
        /// the choice of sign-in method.
        /// </summary>
        private static Device AtMethodStep()
        {
            var device = TestDevice.Start();
            device.Do("tap letsStartButton");
            device.Do("grant");
            device.Do("tap btnLoginRegisterRegister");
            return device;
        }

        /// <summary>
        /// Takes the phone route with the default essential info and stops at the personal-info
        /// step.
        /// </summary>
        private static Device PhoneDriverAtPersonalInfo()
        {
            var device = AtMethodStep();
            device.Do("tap registerMethodWithPhoneBtn");
            EssentialInfo(device);
            device.Do("tap registerContinueEssentialInfoBtn");
            return device;
        }

        /// <summary>
        /// Answers the picker with `photo.png`, read relative to the test's working directory, as
        /// the last test's `File.Copy` also assumes.
        /// </summary>
        private static void Pick(Device device, string button) { device.Do("tap " + button); device.Do("result photo.png"); }

        /// <summary>
        /// The default password passes every rule. `TheEssentialInfoRulesAndTheReferralLookup`
        /// shows that an all-lowercase version of it is rejected. An empty code leaves the referral
        /// field blank, which the wizard accepts.
        /// </summary>
        private static void EssentialInfo(Device device, string password = "Secret12#A", string confirm = "Secret12#A", string code = "")
        {
            device.Do("type txtRegisterFullName Sam Driver");
            device.Do("type txtRegisterEmail sam@example.com");
            device.Do("type txtRegisterPassword " + password);
            device.Do("type txtRegisterConfirmPassword " + confirm);
            device.Do("type txtRegisterDriverCode " + code);
        }

        /// <summary>From the personal-info step to the SMS code, every step filled.</summary>
        private static string ToPhoneVerification(Device device, bool licenceBack = true, string year = "2018")
        {
            Pick(device, "imgRegisterUpdateProfile");
            device.Do("type txtRegisterNationalID 29010200123456");
            device.Do("tap txtRegisterDateofBirthImgBtn");
            device.Do("date 1990-10-20");
            device.Do("tap txtRegisterCountryImageBtn");
            device.Do("country EG");
            // State position 5 of the Egyptian list is saved as "C", which the email test checks
            // in the record.
            device.Do("select drop_edit_profile_states 5");
            device.Do("type txtRegisterAddress 1 Nile Street");
            // The number is typed without its country code. With Egypt chosen it becomes
            // +201001234567 in the SMS and "+20.1001234567" in the record.
            device.Do("type txtRegisterMobileNumber 1001234567");
            Assert.Contains("layoutRegisterVehicleDetail", device.Do("tap registerContinuePersonalBtn"));
            Pick(device, "imgRegisterCarPhoto");
            device.Do("type txtRegisterVehiclePlateNo 123-ABC");
            device.Do("type txtRegisterVehicleBrand Toyota");
            device.Do("type txtRegisterVehicleModel Corolla");
            device.Do("type txtRegisterVehicleYear " + year);
            device.Do("tap txtRegisterVehicleColorImgBtn");
            // Saved as "#ffff0000", with a full alpha byte added in front of the typed colour.
            device.Do("color #ff0000");
            device.Do("tap txtRegisterDriverLicenseExpireDateImgBtn");
            device.Do("date 2028-05-01");
            device.Do("tap txtRegisterCarLicenseExpireDateImgBtn");
            device.Do("date 2027-06-01");
            device.Do("tap registerContinueVehicleDetailBtn");
            // Each of these three steps takes a front and a back photo, and the buttons are named
            // from the step, for example `registerDriverLicenseFrontBtn`.
            foreach (var step in new[] { "DriverID", "DriverLicense", "CarLicense" })
            {
                Pick(device, "register" + step + "FrontBtn");
                // With `licenceBack` false, this returns the screen dump after continuing without
                // the licence back, not a code. Callers use it to read the error snackbar.
                if (!licenceBack && step == "DriverLicense") return device.Do("tap registerContinue" + step + "Btn");
                Pick(device, "register" + step + "BackBtn");
                device.Do("tap registerContinue" + step + "Btn");
            }
            Pick(device, "registerCarTechnicalValidityBtn");
            device.Do("tap registerContinueCarTechnicalValidityBtn");
            Pick(device, "registerDriverDrugDetectionBtn");
            var screen = device.Do("tap registerContinueDriverDrugDetectionBtn");
            Assert.Contains("layoutRegisterAccVerifyMobileNoMain", screen);
            // If the SMS line is absent, the failed match gives an empty string rather than an
            // exception.
            return Regex.Match(screen, @"to \+201001234567: your verification code is (\d+)").Groups[1].Value;
        }

        private static string EnterCode(Device device, string code)
        {
            device.Do("type txtRegisterAccVerfiyMobileOTPToken " + code);
            return device.Do("tap registerSubmitPhoneBtn");
        }

        private static string Record(Device device, string uid) => device.Service<DatabaseServer>().Json("zenvira/drivers/" + uid);

        [Fact]
        public void AnEmailDriverRegistersThroughEveryStepAndSignsInWithThatEmailLater()
        {
            var device = AtMethodStep();
            // A driver whose code is REF123 must exist before the step checks the referral. The
            // new record then gets both that code and the referrer's id, ref1.
            device.Do("db set zenvira/drivers/ref1 {\"driverCode\":\"REF123\",\"fullname\":\"Referrer\"}");
            device.Do("tap registerMethodWithEmailBtn");
            EssentialInfo(device, code: "REF123");
            Assert.Contains("layoutRegisterPersonalInfo", device.Do("tap registerContinueEssentialInfoBtn"));

            var code = ToPhoneVerification(device);
            // The wrong code is chosen so that it can never equal the real one: 111111 if the real
            // code is 000000, otherwise 000000. The error snackbar must appear exactly once.
            Assert.Single(Regex.Matches(EnterCode(device, code == "000000" ? "111111" : "000000"), "snackbar: The sms verification code used to create the phone auth credential is invalid"));
            Assert.Contains("[MainActivity]", EnterCode(device, code));

            var uid = device.Service<AuthServer>().FindByEmail("sam@example.com").Uid;
            var record = Record(device, uid);
            foreach (var field in new[] { "\"fullname\":\"Sam Driver\"", "\"phone\":\"+20.1001234567\"", "\"nationalId\":\"29010200123456\"",
                "\"birthDate\":\"1990-10-20\"", "\"countryCode\":\"EG\"", "\"state\":\"C\"", "\"vehicleColor\":\"#ffff0000\"", "\"signinMethod\":\"Email\"",
                "\"referralDriverCode\":\"REF123\"", "\"referralDriverID\":\"ref1\"", "\"driverLicenseCardExpireDate\":\"2028-05-01\"" })
            {
                Assert.Contains(field, record);
            }
            Assert.Equal("Sam Driver", device.Preferences("userinfo")["fullname"]);

            device.Do("page 1");
            device.Do("tap signoutBtn");
            // Signing out and relaunching proves the new account works through the ordinary login
            // path, not just the session the wizard left behind.
            device.Do("relaunch");
            device.Do("tap letsStartButton");
            device.Do("tap btnLoginRegisterLogin");
            device.Do("auth verify sam@example.com");
            Assert.Contains("[MainActivity]", TestDevice.SignIn(device, "sam@example.com", "Secret12#A"));
        }

        [Fact]
        public void TheEmailAccountIsMadeBeforeTheWizardGoesOnAndFollowsACorrectedAddress()
        {
            var device = AtMethodStep();
            device.Do("auth add sam@example.com Other12#B");
            device.Do("tap registerMethodWithEmailBtn");
            EssentialInfo(device);
            var screen = device.Do("tap registerContinueEssentialInfoBtn");
            // The clash is reported on the essential-info step itself, so the email account must
            // be created there, before any later step.
            Assert.Contains("The email address is already in use", screen);
            Assert.DoesNotContain("layoutRegisterPersonalInfo", screen);

            device.Do("type txtRegisterEmail sam@exampel.com");
            Assert.Contains("layoutRegisterPersonalInfo", device.Do("tap registerContinueEssentialInfoBtn"));
            // After going back and changing the address again, the signed-in account's email must
            // follow the newest address, as the final `CurrentUser` check shows.
            device.Do("tap imgRegisterBackBtn");
            device.Do("type txtRegisterEmail sam.driver@example.com");
            Assert.Contains("layoutRegisterPersonalInfo", device.Do("tap registerContinueEssentialInfoBtn"));
            Assert.Equal("sam.driver@example.com", FirebaseAuth.Instance.CurrentUser.Email);
        }

        [Fact]
        public void EachCountryBringsAllItsOwnStates()
        {
            var device = PhoneDriverAtPersonalInfo();
            device.Do("tap txtRegisterCountryImageBtn");
            var screen = device.Do("country EG");
            // "item 26" present and "item 27" absent pin the Egyptian list to an exact length.
            Assert.Contains("item 26:", screen);
            Assert.DoesNotContain("item 27:", screen);
            device.Do("tap txtRegisterCountryImageBtn");
            screen = device.Do("country US");
            Assert.Contains("\"Wyoming\"", screen);
            // Choosing another country must replace the states rather than add to them, so no
            // Egyptian name remains.
            Assert.DoesNotContain("\"Cairo\"", screen);
        }

        [Fact]
        public void GoogleAndFacebookDriversGetNameAndEmailLockedAndTheirRecordUnderTheirSignInUid()
        {
            foreach (var (button, account) in new[] { ("registerMethodGoogleBtn", "gina@example.com Gina Driver"), ("registerMethodFaceBookBtn", "fay@example.com Fay Driver") })
            {
                var device = AtMethodStep();
                // Both passes first cancel a Google pick and dismiss the error dialog. This checks
                // that a cancelled pick leaves the step usable before the real button is tried.
                device.Do("tap registerMethodGoogleBtn");
                device.Do("result cancel");
                device.Do("tap " + device.Str("error_OK"));
                device.Do("tap " + button);
                var screen = device.Do("result " + account);
                Assert.Contains("txtRegisterFullName \"" + account.Split(' ', 2)[1] + "\" disabled", screen);
                Assert.DoesNotContain("txtRegisterPasswordLayout", screen);
                device.Do("tap registerContinueEssentialInfoBtn");
                Assert.Contains("[MainActivity]", EnterCode(device, ToPhoneVerification(device)));
                var uid = FirebaseAuth.Instance.Uid;
                Assert.Contains("\"email\":\"" + account.Split(' ')[0] + "\"", Record(device, uid));

                device.Do("page 1");
                device.Do("tap signoutBtn");
                device.Do("relaunch");
                device.Do("tap letsStartButton");
                device.Do("tap btnLoginRegisterLogin");
                // The Facebook pass reuses the id `registerMethodFaceBookBtn` on the login screen,
                // while Google uses `btnLoginGoogle`.
                device.Do(button == "registerMethodGoogleBtn" ? "tap btnLoginGoogle" : "tap registerMethodFaceBookBtn");
                Assert.Contains("[MainActivity]", device.Do("result " + account));
                // The same uid after signing in again shows that the record was written under the
                // provider account, not under a separate one.
                Assert.Equal(uid, FirebaseAuth.Instance.Uid);
            }
        }

        [Fact]
        public void APhoneDriversRecordIsUnderThePhoneAccount()
        {
            var device = PhoneDriverAtPersonalInfo();
            // The year is typed in Arabic-Indic digits and must be stored as the number 2018.
            Assert.Contains("[MainActivity]", EnterCode(device, ToPhoneVerification(device, year: "٢٠١٨")));
            // `Single` also requires that verification created exactly one account with this
            // phone.
            var account = device.Service<AuthServer>().Accounts.Single(a => a.Phone == "+201001234567");
            Assert.Contains("\"signinMethod\":\"Phone\"", Record(device, account.Uid));
            Assert.Contains("\"vehicleYear\":2018", Record(device, account.Uid));
        }

        [Fact]
        public void TheEssentialInfoRulesAndTheReferralLookup()
        {
            var device = AtMethodStep();
            Assert.Contains("[ExpressLoginRegisterActivity]", device.Do("tap imgRegisterBackBtn"));
            device.Do("tap btnLoginRegisterRegister");
            device.Do("tap registerMethodWithEmailBtn");

            device.Do("type txtRegisterFullName Sam");
            device.Do("type txtRegisterEmail sam-at-example");
            var screen = device.Do("tap registerContinueEssentialInfoBtn");
            Assert.Contains("error \"" + device.Str("name_error_detail") + "\"", screen);
            Assert.Contains("error \"" + device.Str("email_no_valid") + "\"", screen);

            // `EssentialInfo` retypes every field, so the earlier bad name and email are replaced.
            // Only the confirmation differs, and only in letter case.
            EssentialInfo(device, "Secret12#A", "secret12#a");
            Assert.Contains("error \"" + device.Str("mismatch_password_error") + "\"", device.Do("tap registerContinueEssentialInfoBtn"));

            EssentialInfo(device, "secret12#a", "secret12#a");
            Assert.Contains("error \"" + device.Str("invalid_password_type") + "\"", device.Do("tap registerContinueEssentialInfoBtn"));

            EssentialInfo(device, code: "NOPE99");
            screen = device.Do("tap registerContinueEssentialInfoBtn");
            Assert.Contains("error \"" + device.Str("driver_code_invalid_detail") + "\"", screen);
            Assert.DoesNotContain("layoutRegisterPersonalInfo", screen);

            // A code made of spaces counts as no code and lets the step go on, unlike the unknown
            // NOPE99.
            device.Do("type txtRegisterDriverCode    ");
            Assert.Contains("layoutRegisterPersonalInfo", device.Do("tap registerContinueEssentialInfoBtn"));
        }

        [Fact]
        public void TheLaterStepsCheckTheirFieldsAndPhotos()
        {
            var device = PhoneDriverAtPersonalInfo();

            device.Do("type txtRegisterNationalID 12345");
            device.Do("tap txtRegisterDateofBirthImgBtn");
            // Backing out of the date picker leaves the birth date empty. The step still passes
            // once the ID and phone are valid.
            device.Do("back");
            device.Do("tap txtRegisterCountryImageBtn");
            device.Do("country EG");
            device.Do("type txtRegisterMobileNumber 12");
            var screen = device.Do("tap registerContinuePersonalBtn");
            Assert.Contains("error \"" + device.Str("driver_NationalID_invalid") + "\"", screen);
            Assert.Contains("error \"" + device.Str("invalid_phone_detail") + "\"", screen);

            device.Do("type txtRegisterNationalID 29010200123456");
            device.Do("type txtRegisterMobileNumber 1001234567");
            Assert.Contains("layoutRegisterVehicleDetail", device.Do("tap registerContinuePersonalBtn"));

            device.Do("tap txtRegisterDriverLicenseExpireDateImgBtn");
            // The expiry date is shown day first, while the date command takes year first.
            Assert.Contains("txtRegisterDriverLicenseExpireDate \"01/05/2028\"", device.Do("date 2028-05-01"));
            // Going back must not have filled in the birth date that was never picked.
            Assert.DoesNotContain("txtRegisterDateofBirth \"", device.Do("tap imgRegisterBackBtn"));
            device.Do("tap registerContinuePersonalBtn");

            device.Do("type txtRegisterVehiclePlateNo ABC");
            device.Do("type txtRegisterVehicleYear 1700");
            screen = device.Do("tap registerContinueVehicleDetailBtn");
            Assert.Contains("error \"" + device.Str("Invalid_plateno") + "\"", screen);
            Assert.Contains("error \"" + device.Str("invalid_year") + "\"", screen);
            // The plate, the year and the missing car photo are all reported by one tap.
            Assert.Contains("snackbar: " + device.Str("carfile_required"), screen);
        }

        [Fact]
        public void AMissingDrivingLicenceBackGetsItsOwnMessage()
        {
            var device = PhoneDriverAtPersonalInfo();
            var screen = ToPhoneVerification(device, licenceBack: false);
            Assert.Contains("snackbar: " + device.Str("driver_license_back_required"), screen);
            // The ID back was supplied, so only the licence-specific message may appear.
            Assert.DoesNotContain(device.Str("driver_idback_required"), screen);
        }

        /// <summary>The older sign-up screen, reached by signing out, with its fields filled in.</summary>
        private static Device AtOlderSignUp(string email)
        {
            var device = TestDevice.SignedIn();
            device.Do("page 1");
            device.Do("tap signoutBtn");
            device.Do("tap clickToSignUp");
            device.Do("tap register");
            device.Do("type fullNameText Ann Lee");
            device.Do("type phoneText +20.1009998887");
            device.Do("type emailText " + email);
            device.Do("type passwordText Secret123");
            device.Do("type registorcarplanetext 456-XY");
            return device;
        }

        [Fact]
        public void TheOlderSignUpUploadsTheEightPicturesAndSavesTheRecordUnderTheNewUid()
        {
            var device = AtOlderSignUp("ann@example.com");
            // Saving with no pictures at all is refused first, with the driver-image message.
            Assert.Contains("snackbar: " + device.Str("driverimageerrormessage"), device.Do("tap saveSettingBtn"));

            foreach (var button in new[] { "driverImage", "driverIdCardFront", "driverIdCardBack", "driverLicenseCardFront", "driverLicenseCardBack", "carLicenseCardFront", "carLicenseCardBack", "carImage" })
            {
                Pick(device, button + "UploadButton");
            }
            Assert.Contains("[MainActivity]", device.Do("tap saveSettingBtn"));

            var uid = device.Service<AuthServer>().FindByEmail("ann@example.com").Uid;
            // The picture path must use the uid of the newly created account, inside the bucket
            // driver-console.example.
            Assert.Matches("\"carUrl\":\"https://localhost/v0/b/driver-console.example/o/" + uid + "%2Fimages%2FCarImage%2F[^\"]+\\?alt=media\"", Record(device, uid));
            Assert.Equal(uid, device.Preferences("userinfo")["uid"]);
        }

        [Fact]
        public void TheOlderSignUpIsSavedAgainAfterAFailedAccountOrUploadAndWritesOnce()
        {
            var device = AtOlderSignUp("driver@example.com");
            // A unique temporary copy can be deleted to make the driver-image upload fail and
            // copied back to make it succeed, without touching `photo.png`.
            var picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".png");
            System.IO.File.Copy("photo.png", picture);
            device.Do("tap driverImageUploadButton");
            device.Do("result " + picture);
            foreach (var button in new[] { "driverIdCardFront", "driverIdCardBack", "driverLicenseCardFront", "driverLicenseCardBack", "carLicenseCardFront", "carLicenseCardBack", "carImage" })
            {
                Pick(device, button + "UploadButton");
            }
            Assert.Contains("The email address is already in use", device.Do("tap saveSettingBtn"));

            device.Do("type emailText ann@example.com");
            System.IO.File.Delete(picture);
            Assert.Contains("snackbar: " + device.Str("driverimageuploaderrormessage"), device.Do("tap saveSettingBtn"));
            // The storage count covers the whole device log. After the failed upload, at most
            // seven pictures have been stored across both saves.
            Assert.Equal(7, device.Count("I/FirebaseStorage: stored"));

            System.IO.File.Copy("photo.png", picture);
            var screen = device.Do("tap saveSettingBtn");
            System.IO.File.Delete(picture);
            Assert.Contains("[MainActivity]", screen);
            Assert.Single(Regex.Matches(screen, "snackbar: Driver is registered successfully"));
            // 15 − 7 = 8, so the successful save uploads all eight pictures again rather than
            // reusing the seven stored earlier. Its success message still appears exactly once.
            Assert.Equal(15, device.Count("I/FirebaseStorage: stored"));
        }
    }
}
