using System;
using Firebase.Database;
using StandIn;
using Xunit;

namespace ExpressDriver.Tests
{
    public class MainScreenTests
    {
        /// <summary>
        /// The two entries under `rate`, 4 and 5, average to the 4.5 and the rater count of 2 that
        /// the rating test reads; `totalRating` 9 over `numRatings` 2 gives the same figure.
        /// `driverCode` and `vehicleBrand` are the fields the account test expects to survive a
        /// profile save.
        /// </summary>
        private const string Record = "{\"fullname\":\"Sam Driver\",\"email\":\"driver@example.com\",\"phone\":\"+20.1001234567\",\"driverCode\":\"SAM123\",\"vehicleBrand\":\"Toyota\",\"totalRating\":\"9\",\"numRatings\":\"2\",\"rate\":{\"r1\":{\"riderName\":\"Rita\",\"ratingValue\":\"4\",\"riderReview\":\"Good\",\"created_at\":\"2026-12-01 10:00:00\"},\"r2\":{\"riderName\":\"Ron\",\"ratingValue\":\"5\",\"riderReview\":\"Great\",\"created_at\":\"2026-12-02 10:00:00\"}}}";

        /// <summary>
        /// Every test that uses this helper starts from a confirmed main screen, so a failed
        /// sign-in shows up here rather than as a confusing later assertion.
        /// </summary>
        private static Device AtMain()
        {
            var device = TestDevice.SignedIn(Record);
            Assert.Contains("[MainActivity]", device.Do("screen"));
            return device;
        }

        /// <summary>
        /// Builds the JSON by plain concatenation, so no argument may contain a double quote or
        /// backslash. `extra` is inserted verbatim just before the closing brace and must start
        /// with a comma. For id "t1" the rider is "Rider t1", with rider_id "u-t1".
        /// </summary>
        private static void Trip(Device device, string id, string driver, string status, string fare, string createdAt, string extra = "") =>
            device.Do("db set zenvira/rideRequest/" + id + " {\"driver_id\":\"" + driver + "\",\"rider_id\":\"u-" + id + "\",\"rider_name\":\"Rider " + id +
                "\",\"status\":\"" + status + "\",\"fares\":\"" + fare + "\",\"created_at\":\"" + createdAt + "\"" + extra + "}");

        [Fact]
        public void EarningsPageSearchesOpensEditsAndSavesATripAndAnEmptySearchClearsTheRows()
        {
            var device = AtMain();
            var month = DateTime.Now.ToString("yyyy-MM");
            // t1 and t3 differ only in their date, and t1 and t2 only in their driver, so a search
            // that shows t1 alone must filter on both the signed-in driver and the date.
            Trip(device, "t1", "drv1", "ended", "25.5", month + "-01 09:00:00");
            Trip(device, "t2", "other", "ended", "99", month + "-01 10:00:00");
            Trip(device, "t3", "drv1", "ended", "15", "2020-01-01 10:00:00");
            Assert.Contains("pages [*Earnings | Account]", device.Do("screen"));

            var screen = device.Do("tap tripSearchViewSearchbtn");
            Assert.Contains("Rider t1", screen);
            Assert.DoesNotContain("Rider t2", screen);
            Assert.DoesNotContain("Rider t3", screen);

            device.Do("select summaryTripDetailByDriverList 0");
            device.Do("type txttripDetailViewTripFare 30");
            // Status position 3 is saved as "arrived". The typed fare comes back as the number 30,
            // not as the string the trip was created with.
            device.Do("select tripDetailStatusSpinner 3");
            device.Do("tap tripDetailOkbtn");
            var trip = device.Service<DatabaseServer>().Json("zenvira/rideRequest/t1");
            Assert.Contains("\"status\":\"arrived\"", trip);
            Assert.Contains("\"fares\":30", trip);

            // A search that finds nothing must show the generic failure dialog and, once Ok is
            // tapped, must clear the rows left by the previous successful search.
            device.Do("select spinnerTripStatus 2");
            Assert.Contains(device.Str("GenericViewRecordsOperationFailedMessage"), device.Do("tap tripSearchViewSearchbtn"));
            Assert.DoesNotContain("Rider t1", device.Do("tap Ok"));

            device.Do("select spinnerTripStatus 0");
            Assert.Contains("Rider t1", device.Do("tap tripSearchViewSearchbtn"));
            // Removing the whole ride-request node checks the same failure path when the tree is
            // empty rather than merely filtered out.
            device.Do("db set zenvira/rideRequest null");
            Assert.Contains(device.Str("GenericViewRecordsOperationFailedMessage"), device.Do("tap tripSearchViewSearchbtn"));
            Assert.DoesNotContain("Rider t1", device.Do("tap Ok"));
        }

        [Fact]
        public void AccountPageUploadsPhotosAndSavesTheProfileKeepingTheOtherLocalFields()
        {
            var device = AtMain();
            var screen = device.Do("page 1");
            Assert.Contains("TextInputEditText \"Sam Driver\"", screen);

            device.Do("tap carImageUploadButton");
            device.Do("result photo.png");
            device.Do("type driverCarPlateNoInputLta 777-ZZ");
            Assert.Contains("snackbar: " + device.Str("txt_profile_updated"), device.Do("tap confirmRegistrationButton"));

            var record = device.Service<DatabaseServer>().Json("zenvira/drivers/drv1");
            Assert.Contains("\"carPlateNo\":\"777-ZZ\"", record);
            // `[^/]+` stands for the storage bucket and `[^"]+` for the file name; `%2F` is the
            // encoded slash inside the object path under the driver's uid.
            Assert.Matches("\"carUrl\":\"https://localhost/v0/b/[^/]+/o/drv1%2Fimages%2FCarImage%2F[^\"]+\\?alt=media\"", record);
            var local = device.Preferences("userinfo");
            // Only the plate was typed, yet driverCode and vehicleBrand must still hold the values
            // from the signed-in record, so the save has to merge into the local profile rather
            // than replace it.
            Assert.Equal("777-ZZ", local["carPlateNo"]);
            Assert.Equal("SAM123", local["driverCode"]);
            Assert.Equal("Toyota", local["vehicleBrand"]);

            device.Do("tap carImageUploadButton");
            device.Do("result photo.png");
            screen = device.Do("tap confirmRegistrationButton");
            // Counts the snackbar text within this one dump. Two matches would mean a second save
            // reported success twice.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "snackbar: " + device.Str("txt_profile_updated")));
        }

        [Fact]
        public void AccountPageShowsARecordWithNoFullName()
        {
            // The record lacks fullname entirely. The page must open without an error dialog and
            // still fill the other fields, such as the phone.
            var device = TestDevice.SignedIn(Record.Replace("\"fullname\":\"Sam Driver\",", ""));
            var screen = device.Do("page 1");
            Assert.DoesNotContain("[dialog", screen);
            Assert.Contains("TextInputEditText \"+20.1001234567\"", screen);
        }

        [Fact]
        public void TheTripEditorsAllSetsNoStatus()
        {
            var device = AtMain();
            Trip(device, "t1", "drv1", "ended", "25.5", DateTime.Now.ToString("yyyy-MM") + "-01 09:00:00");
            device.Do("tap tripSearchViewSearchbtn");
            device.Do("select summaryTripDetailByDriverList 0");
            // Position 0 is the "all" entry. Choosing it and confirming must leave the stored
            // status unchanged, as the "ended" check shows.
            device.Do("select tripDetailStatusSpinner 0");
            device.Do("tap tripDetailOkbtn");
            Assert.Contains("\"status\":\"ended\"", device.Service<DatabaseServer>().Json("zenvira/rideRequest/t1"));
        }

        [Fact]
        public void EarningScreenCountsTodayToMidnightAndAveragesIndividualRatings()
        {
            var device = AtMain();
            // Uses the UTC date. The 23:59:30 time checks that "today" reaches up to midnight.
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            Trip(device, "t1", "drv1", "ended", "12", today + " 23:59:30", ",\"rate\":{\"a\":{\"ratingValue\":\"5\"},\"b\":{\"ratingValue\":\"3\"}}");
            Trip(device, "t2", "drv1", "cancelled", "10", "2026-01-02 09:00:00");
            Trip(device, "t3", "drv1", "ended", "20", "2026-01-03 09:00:00", ",\"tripBalancedCleared\":\"1\"");

            var screen = device.Do("tap btnMainEarning");
            // Worked numbers: today has only t1 at 12, with ratings 5 and 3 averaging 4. The total
            // is 12 + 20 = 32, because cancelled t2 is excluded and counted as one cancellation.
            // The amount due is 12, because t3 is marked `tripBalancedCleared`. The trailing space
            // or newline after each number stops, for example, 12 matching 120 or 4 matching 4.5.
            Assert.Contains("txtDriverEarningTodayEarningAmount \"12 ", screen);
            Assert.Contains("txtDriverEarningTodayRatingValue \"4\n", screen);
            Assert.Contains("txtDriverEarningTodayCompletedTripCount \"1\n", screen);
            Assert.Contains("txtDriverEarningTotalEarningAmount \"32 ", screen);
            Assert.Contains("txtDriverEarningTotalCanceledTripCount \"1\n", screen);
            Assert.Contains("txtDriverEarningAmountDueAmount \"12 ", screen);
            Assert.Contains("[MainActivity]", device.Do("tap driverEarningBackBtn"));
        }

        [Fact]
        public void NetworkScreenShowsTheCodeTheReferredDriversAndShares()
        {
            var device = AtMain();
            // drv2 names drv1 as its referrer, so it must appear in the signed-in driver's network
            // list.
            device.Do("db set zenvira/drivers/drv2 {\"fullname\":\"Referred One\",\"referralDriverID\":\"drv1\"}");
            var screen = device.Do("tap btnMainNetwork");
            Assert.Contains("txtNetworkDriverReferCodeValue \"SAM123\"", screen);
            Assert.Contains("ImageView tripHistoryBackBtn", screen);
            // Only the part of the dump after the list's header is searched, so the name has to
            // come from a list row and not from elsewhere on the screen.
            Assert.Contains("txtNetworkDriverName \"Referred One\"", screen.Split("ListView tripHistoryTripList")[1]);

            // Without the com.whatsapp package installed, sharing shows the install dialog. After
            // the package is installed, the same tap must send a chooser intent aimed at that
            // package.
            Assert.Contains(device.Str("com_network_driver_refercode_share_Via_whatappinstall_title"), device.Do("tap btnNetworkDriverReferCodeShareWithWhatsup"));
            device.Do("tap " + device.Str("dialog_canceled"));
            device.Do("install com.whatsapp");
            Assert.Contains("intent: android.intent.action.CHOOSER android.intent.extra.INTENT=android.intent.action.SEND type=text/plain package=com.whatsapp", device.Do("tap btnNetworkDriverReferCodeShareWithWhatsup"));
            Assert.Contains("SAM123", device.Do("tap txtNetworkDriverMoreSharingOption"));
            Assert.Contains("[MainActivity]", device.Do("tap tripHistoryBackBtn"));
        }

        [Fact]
        public void RatingScreenShowsTheAverageTheCountOfRatersAndTheReviews()
        {
            var device = AtMain();
            var screen = device.Do("tap btnMainRating");
            Assert.Contains("txtRateDriverRateValue \"4.5\"", screen);
            Assert.Contains("rateBarDriverRate rating 4.5", screen);
            Assert.Contains("txtRateDriverTotalRateValue \"" + device.Str("rate_driver_by") + " 2\"", screen);
            Assert.Contains("txtViewDetails \"Great\"", screen);
            Assert.Contains("[MainActivity]", device.Do("back"));
        }

        [Fact]
        public void HistoryNotificationsAndHelpComeBackToMain()
        {
            var device = AtMain();
            Trip(device, "t1", "drv1", "ended", "25", "2026-12-01 09:00:00");
            device.Do("db set zenvira/notification/drv1/n1 {\"title\":\"Welcome\",\"message\":\"Your account is active\",\"createdOn\":\"2026-12-10 08:00:00\"}");

            Assert.Contains("txtHistoryTripStatus \"Ended\"", device.Do("tap btnMainHistory"));
            Assert.Contains("[MainActivity]", device.Do("tap tripHistoryBackBtn"));
            Assert.Contains("txtNotificationTitle \"Welcome\"", device.Do("tap btnMainNotification"));
            Assert.Contains("[MainActivity]", device.Do("back"));
            Assert.Contains("[ExpresHelpActivity]", device.Do("tap btnMainHelp"));
            Assert.Contains("[MainActivity]", device.Do("tap helpBackBtn"));
            // Each screen has to close when it returns, not stay stacked under the main screen, so
            // exactly one activity remains.
            Assert.Single(device.Activities);
        }

        [Fact]
        public void TheLocalProfileAndTheFareSettingsFollowTheDatabaseWhileMainRuns()
        {
            var device = AtMain();
            // The preferences are read straight after the database writes, with no screen step in
            // between. The test therefore expects the app's listeners to have updated both
            // preference files by the time `Do` returns.
            device.Do("db set zenvira/drivers/drv1/fullname \"Samuel Driver\"");
            device.Do("db set zenvira/admin/setting/fresetting {\"settingId\":\"s1\",\"basicFare\":\"7.5\",\"referralDriverCommFare\":\"2\"}");
            Assert.Equal("Samuel Driver", device.Preferences("userinfo")["fullname"]);
            Assert.Equal("7.5", device.Preferences("faresetting")["basicFare"]);
            Assert.Equal("2", device.Preferences("faresetting")["referralDriverCommFare"]);
        }
    }
}
