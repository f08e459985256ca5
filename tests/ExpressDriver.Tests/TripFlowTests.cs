/*
 * Follows ride requests from the database through the driver's main screen. It covers which
 * requests are offered, one offer at a time, background notifications, the route and status steps
 * of an accepted trip, and the payment and rating that close it. AtMain signs in a driver who has
 * a referrer and a cash referral balance, and seeds the referrer, the commission setting and the
 * rider; Accepted then adds request r1 and accepts it. Requests are written with db set, and
 * results are read from the screen text, the userinfo preferences and the stored JSON.
 */
using System.Globalization;
using Firebase.Database;
using StandIn;
using Xunit;

namespace ExpressDriver.Tests
{
    public class TripFlowTests
    {
        /// <summary>
        /// Driver record with referrer ref1 and a cash referral balance of 5, the credit the
        /// payment tests spend.
        /// </summary>
        private const string Driver = "{\"fullname\":\"Sam Driver\",\"email\":\"driver@example.com\",\"driverCode\":\"SAM123\",\"referralDriverID\":\"ref1\",\"cashReferralBalance\":\"5\"}";

        /// <summary>
        /// Builds a request JSON for rider u1 with fare 40. driver and status decide whether this
        /// driver is offered it, and extra is spliced before the closing brace to add fields such
        /// as tolls or a discount.
        /// </summary>
        private static string Request(string driver = "drv1", string status = "normal", string extra = "", string pickup = "Tahrir Square") =>
            "{\"driver_id\":\"" + driver + "\",\"rider_id\":\"u1\",\"rider_name\":\"Rita Rider\",\"status\":\"" + status + "\",\"fares\":\"40\"," +
            "\"pickup_address\":\"" + pickup + "\",\"destination_address\":\"Giza Pyramids\",\"location\":{\"latitude\":30.0444,\"longitude\":31.2357}," +
            "\"destination\":{\"latitude\":29.9792,\"longitude\":31.1342}" + extra + "}";

        /// <summary>
        /// Seeds a referrer balance of 1, a referral commission of 2 and an unpaid rider cancel
        /// balance of 3; the payment tests trace these numbers.
        /// </summary>
        private static Device AtMain()
        {
            var device = TestDevice.SignedIn(Driver);
            device.Do("db set zenvira/drivers/ref1 {\"fullname\":\"Referrer\",\"cashReferralBalance\":\"1\"}");
            device.Do("db set zenvira/admin/setting/fresetting {\"settingId\":\"s1\",\"referralDriverCommFare\":\"2\"}");
            device.Do("db set mego/users/u1 {\"fullname\":\"Rita Rider\",\"cancelBalance\":\"3\"}");
            return device;
        }

        private static string Json(Device device, string path) => device.Service<DatabaseServer>().Json(path);

        /// <summary>
        /// Leaves r1 accepted as the current trip, the starting point for the trip-button steps.
        /// </summary>
        private static Device Accepted()
        {
            var device = AtMain();
            device.Do("db set zenvira/rideRequest/r1 " + Request());
            device.Do("tap btnPickupRequestAcceptPickup");
            return device;
        }

        [Fact]
        public void OnlyThisDriversNormalRequestsAreShownAndEachOnce()
        {
            var device = AtMain();
            // Requests for another driver, or not in normal status, open no offer dialog.
            Assert.DoesNotContain("[dialog", device.Do("db set zenvira/rideRequest/r0 " + Request(driver: "other")));
            Assert.DoesNotContain("[dialog", device.Do("db set zenvira/rideRequest/r9 " + Request(status: "accepted")));

            var screen = device.Do("db set zenvira/rideRequest/r1 " + Request());
            Assert.Contains("lblPickupRequestPickupAddress \"Tahrir Square\"", screen);
            Assert.Contains("marker \"" + device.Str("lblMyPos") + "\" at 30.0444,31.2357", screen);

            device.Do("tap btnPickupRequestRejectPickup");
            Assert.Equal("\"rejected\"", Json(device, "zenvira/rideRequest/r1/status"));
            // Resetting r1 to normal after the reject does not show it again, so each request is
            // offered once.
            device.Do("db set zenvira/rideRequest/r1/status \"normal\"");
            Assert.DoesNotContain("[dialog", device.Do("screen"));
        }

        [Fact]
        public void ASecondRequestWaitsForTheOpenOfferAndEachOfferAnswersItsOwnRequest()
        {
            var device = AtMain();
            device.Do("db set zenvira/rideRequest/r1 " + Request());
            // While r1's offer is open, r2 is held back; rejecting r1 then offers r2.
            var screen = device.Do("db set zenvira/rideRequest/r2 " + Request(pickup: "Cairo Tower"));
            Assert.Contains("\"Tahrir Square\"", screen);
            Assert.DoesNotContain("\"Cairo Tower\"", screen);

            screen = device.Do("tap btnPickupRequestRejectPickup");
            Assert.Equal("\"rejected\"", Json(device, "zenvira/rideRequest/r1/status"));
            Assert.Contains("\"Cairo Tower\"", screen);

            screen = device.Do("tap btnPickupRequestAcceptPickup");
            // Accepting answers r2 only, and r1 keeps its rejected status, so each offer writes to
            // its own request.
            Assert.Equal("\"accepted\"", Json(device, "zenvira/rideRequest/r2/status"));
            Assert.Equal("\"rejected\"", Json(device, "zenvira/rideRequest/r1/status"));
            Assert.DoesNotContain("[dialog", screen);
            Assert.Contains("btnMainTrip", screen);
        }

        [Fact]
        public void AnOfferTheRiderCancelsCloses()
        {
            var device = AtMain();
            device.Do("db set zenvira/rideRequest/r1 " + Request());
            // A rider cancel closes the offer, and the app leaves the cancelled status as it is.
            Assert.DoesNotContain("[dialog", device.Do("db set zenvira/rideRequest/r1/status \"cancelled\""));
            Assert.Equal("\"cancelled\"", Json(device, "zenvira/rideRequest/r1/status"));
        }

        [Fact]
        public void AfterSignOutTheOldMainScreenNoLongerListens()
        {
            var device = AtMain();
            device.Do("page 1");
            device.Do("tap signoutBtn");
            device.Do("auth add lina@example.com secret2 drv2");
            device.Do("auth verify lina@example.com");
            device.Do("db set zenvira/drivers/drv2 {\"fullname\":\"Lina Driver\",\"email\":\"lina@example.com\",\"driverCode\":\"LINA77\"}");
            device.Do("type textInputEmail lina@example.com");
            device.Do("type textInputPassword secret2");
            Assert.Contains("[MainActivity]", device.Do("tap loginButton"));

            // After the second driver signs in, a change to the first driver's record must not
            // reach the userinfo cache. A request for drv2 must appear exactly once with no
            // notification, so the old screen's listeners have stopped.
            device.Do("db set zenvira/drivers/drv1/driverCode \"SAM999\"");
            Assert.Equal("LINA77", device.Preferences("userinfo")["driverCode"]);
            var screen = device.Do("db set zenvira/rideRequest/r1 " + Request(driver: "drv2"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "lblPickupRequestPickupAddress"));
            Assert.DoesNotContain("notification 0", screen);
        }

        [Fact]
        public void InTheBackgroundANewRequestPostsTheNewOrderNotificationThatBringsItBack()
        {
            var device = AtMain();
            // home puts the app in the background, which sets isBackground to 1 in userinfo.
            device.Do("home");
            Assert.Equal("1", device.Preferences("userinfo")["isBackground"]);

            var screen = device.Do("db set zenvira/rideRequest/r1 " + Request());
            // A request arriving in the background posts notification 0 and sets newRideAssigned.
            // Opening the notification shows the offer in main and resets both flags to 0.
            Assert.Contains("notification 0: ExpressDriver: " + device.Str("error_new_order_notification"), screen);
            Assert.Equal("1", device.Preferences("userinfo")["newRideAssigned"]);

            screen = device.Do("notification 0");
            Assert.Contains("[MainActivity]", screen);
            Assert.Contains("lblPickupRequestPickupAddress \"Tahrir Square\"", screen);
            Assert.Equal("0", device.Preferences("userinfo")["newRideAssigned"]);
            Assert.Equal("0", device.Preferences("userinfo")["isBackground"]);
        }

        [Fact]
        public void AcceptingDrawsTheRouteAndTheTripButtonStepsThroughEachStatus()
        {
            var device = Accepted();
            Assert.Equal("\"accepted\"", Json(device, "zenvira/rideRequest/r1/status"));
            var screen = device.Do("screen");
            // Accepting places markers at pickup and destination, draws a 3-point route of width
            // 30, and centres the camera on the pickup at zoom 18. The route distance is cached as
            // DISTANCE_TEXT.
            Assert.Contains("marker \"Tahrir Square\" at 30.0444,31.2357 marker \"Giza Pyramids\" at 29.9792,31.1342 line of 3 points, width 30 camera on 30.0444,31.2357 zoom 18", screen);
            Assert.Equal("17 km", device.Preferences("userinfo")["DISTANCE_TEXT"]);

            screen = device.Do("tap btnMainSteps");
            // The steps button lists the route's turn instructions in a dialog that btnCloseDlg
            // closes.
            Assert.Contains("\"Head south\"", screen);
            Assert.Contains("\"Turn right", screen);
            Assert.DoesNotContain("[dialog", device.Do("tap btnCloseDlg"));

            // Each trip-button tap advances the status and relabels the button: accepted becomes
            // arrived with the start label, then ontrip with the end label. The third tap writes
            // ended and opens the payment screen.
            foreach (var (status, next) in new[] { ("arrived", "main_trip_start"), ("ontrip", "main_trip_end") })
            {
                Assert.Contains("btnMainTrip \"" + device.Str(next) + "\"", device.Do("tap btnMainTrip"));
                Assert.Equal("\"" + status + "\"", Json(device, "zenvira/rideRequest/r1/status"));
            }
            Assert.Contains("lblCollectPaymentCashToCollect", device.Do("tap btnMainTrip"));
            Assert.Equal("\"ended\"", Json(device, "zenvira/rideRequest/r1/status"));
        }

        [Fact]
        public void TheRidersNewDestinationRedrawsTheRouteAndACancelClearsTheTrip()
        {
            var device = Accepted();
            device.Do("db set zenvira/rideRequest/r1/destination {\"latitude\":30.05,\"longitude\":31.30}");
            Assert.Contains("marker \"Giza Pyramids\" at 30.05,31.3", device.Do("screen"));

            device.Do("tap btnMainSteps");
            var screen = device.Do("db set zenvira/rideRequest/r1/status \"cancelled\"");
            Assert.DoesNotContain("[dialog", screen);
            Assert.DoesNotContain("btnMainTrip", screen);
            Assert.DoesNotContain("line of", screen);
        }

        [Fact]
        public void PaymentTotalsTheTripUsesTheReferralCreditAndSettlesTheBalancesBeforeTheRating()
        {
            var device = Accepted();
            device.Do("tap btnMainTrip");
            device.Do("tap btnMainTrip");
            var screen = device.Do("tap btnMainTrip");
            // The fare of 40 plus the rider's outstanding cancel balance of 3 gives 43, and taking
            // off the driver's referral credit of 5 leaves 38 cash to collect.
            Assert.Contains("lblCollectPaymentOutstandingBalanceValue \"3 ", screen);
            Assert.Contains("lblCollectPaymentCashToCollect \"38 ", screen);

            // Backing out of payment changes no balance, and the trip button reopens the same
            // total.
            Assert.DoesNotContain("[dialog", device.Do("tap btnCollectPaymentHeaderBack"));
            Assert.Equal("\"5\"", Json(device, "zenvira/drivers/drv1/cashReferralBalance"));
            Assert.Contains("lblCollectPaymentCashToCollect \"38 ", device.Do("tap btnMainTrip"));

            // Done settles every balance before the rating screen. fares becomes 43 and the
            // driver's credit drops from 5 to 0. The referrer goes from 1 to 3 by the commission
            // of 2, and the rider's cancel balance is cleared.
            screen = device.Do("tap btnCollectPaymentDone");
            Assert.Contains("lblRateTripRiderName \"Rita Rider\"", screen);
            Assert.Contains("lblRateTripTripTotalFareValue \"38 ", screen);
            Assert.Equal("43", Json(device, "zenvira/rideRequest/r1/fares"));
            Assert.Equal("\"0\"", Json(device, "zenvira/drivers/drv1/cashReferralBalance"));
            Assert.Equal("\"3\"", Json(device, "zenvira/drivers/ref1/cashReferralBalance"));
            Assert.Equal("\"0\"", Json(device, "mego/users/u1/cancelBalance"));

            device.Do("type txtRateTripTripComment Friendly rider");
            screen = device.Do("tap btnRateTripRateTrip");
            // The comment is stored under the rider's rate node, and the finished trip leaves
            // main.
            Assert.Contains("\"driverReview\":\"Friendly rider\"", Json(device, "mego/users/u1/rate"));
            Assert.DoesNotContain("[dialog", screen);
            Assert.DoesNotContain("btnMainTrip", screen);
        }

        [Fact]
        public void TheRiderIsRatedWithTheStarsGiven()
        {
            var device = Accepted();
            for (int i = 0; i < 3; i++) device.Do("tap btnMainTrip");
            device.Do("tap btnCollectPaymentDone");
            // Typing into the rating bar sets the stars, and 4 is stored as the string "4".
            device.Do("type rateBarRateTripRiderRateValue 4");
            device.Do("tap btnRateTripRateTrip");
            Assert.Contains("\"ratingValue\":\"4\"", Json(device, "mego/users/u1/rate"));
        }

        [Fact]
        public void TheRatingTotalHoldsTheStopFaresAsThePaymentDoes()
        {
            var device = AtMain();
            device.Do("db set mego/users/u1/cancelBalance \"4.5\"");
            // Adds tolls, tax, a stop fare and a discount, and raises the fare to 80 with a cancel
            // balance of 4.5. The rating screen must show the same 99.2 total as the payment
            // screen.
            device.Do("db set zenvira/rideRequest/r1 " + Request(extra: ",\"tollsFare\":\"6\",\"taxValue\":\"14\",\"stop1TotalFare\":\"7.5\",\"riderDiscount\":\"5\"")
                .Replace("\"fares\":\"40\"", "\"fares\":\"80\""));
            device.Do("tap btnPickupRequestAcceptPickup");
            device.Do("tap btnMainTrip");
            device.Do("tap btnMainTrip");
            device.Do("tap btnMainTrip");
            Assert.Contains("lblRateTripTripTotalFareValue \"99.2 ", device.Do("tap btnCollectPaymentDone"));
        }

        [Fact]
        public void ADiscountAboveTheChargesUsesNoReferralCredit()
        {
            var device = AtMain();
            // A discount of 60 exceeds fare 40 plus cancel balance 3, so nothing is left to cover
            // and the referral credit of 5 stays.
            device.Do("db set zenvira/rideRequest/r1 " + Request(extra: ",\"riderDiscount\":\"60\""));
            device.Do("tap btnPickupRequestAcceptPickup");
            for (int i = 0; i < 3; i++) device.Do("tap btnMainTrip");
            device.Do("tap btnCollectPaymentDone");
            Assert.Equal("\"5\"", Json(device, "zenvira/drivers/drv1/cashReferralBalance"));
        }

        [Fact]
        public void OnADecimalCommaDeviceStoredNumbersReadAndCreditAsWritten()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a decimal comma. Setting both the current and the default thread culture
            // applies it to any culture-sensitive parsing or formatting in the app.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                var device = AtMain();
                // Dotted stored values must read as written. Fare 40.5 plus cancel balance 3.5 is
                // 44, all of it covered by the 50.5 credit, which leaves 6.5. The referrer's 1
                // gains 2.5 and becomes 3.5.
                device.Do("db set zenvira/admin/setting/fresetting/referralDriverCommFare \"2.5\"");
                device.Do("db set mego/users/u1/cancelBalance \"3.5\"");
                device.Do("db set zenvira/drivers/drv1/cashReferralBalance \"50.5\"");
                device.Do("db set zenvira/rideRequest/r1 " + Request().Replace("\"fares\":\"40\"", "\"fares\":\"40.5\""));
                Assert.Contains("marker \"Tahrir Square\" at 30.0444,31.2357", device.Do("tap btnPickupRequestAcceptPickup"));
                for (int i = 0; i < 3; i++) device.Do("tap btnMainTrip");
                device.Do("tap btnCollectPaymentDone");
                Assert.Equal("44", Json(device, "zenvira/rideRequest/r1/fares"));
                Assert.Equal("\"3.5\"", Json(device, "zenvira/drivers/ref1/cashReferralBalance"));
                Assert.Equal("\"6.5\"", Json(device, "zenvira/drivers/drv1/cashReferralBalance"));
                device.Do("type rateBarRateTripRiderRateValue 4.5");
                device.Do("tap btnRateTripRateTrip");
                Assert.Contains("\"ratingValue\":\"4.5\"", Json(device, "mego/users/u1/rate"));
            }
            finally
            {
                // Restores the culture even when an assert fails, and clearing the default stops
                // later threads from starting in de-DE.
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void MainStartedWithNobodySignedInGoesToLoginOrRegister()
        {
            var device = AtMain();
            device.Do("home");
            device.Do("db set zenvira/rideRequest/r1 " + Request());
            device.Do("resume");
            device.Do("tap btnPickupRequestRejectPickup");
            device.Do("page 1");
            device.Do("tap signoutBtn");
            // Tapping the notification after sign-out starts main with nobody signed in, which
            // sends the app to the login-or-register screen.
            Assert.Contains("[ExpressLoginRegisterActivity]", device.Do("notification 0"));
        }
    }
}
