/*
 * Adapts Firebase phone-verification callbacks to .NET events. Each override first stores what
 * Firebase passed, whether the credential, the exception, or the verification id and resend token,
 * in a property with a private setter. It then raises the matching event with this object as
 * sender, so subscribers read those values from the sender. When no handler is subscribed, the
 * null-conditional invoke skips raising the event.
 */
using System;
using Firebase.Auth;

namespace ExpressDriver.Activities
{
    public class PhoneAuthCallbacks : PhoneAuthProvider.OnVerificationStateChangedCallbacks
    {
        public event EventHandler VerificationCompletedEvent;

        public event EventHandler CodeSentEvent;

        public event EventHandler VerificationFailedEvent;

        public PhoneAuthCredential authCredential { get; private set; }

        public PhoneAuthProvider.ForceResendingToken mResendToken { get; private set; }

        public Firebase.FirebaseException VerficationException { get; private set; }

        public string mVerificationId { get; private set; }

        public override void OnVerificationCompleted(PhoneAuthCredential credential)
        {
            authCredential = credential;
            VerificationCompletedEvent?.Invoke(this, new EventArgs());
        }

        public override void OnVerificationFailed(Firebase.FirebaseException exception)
        {
            VerficationException = exception;
            VerificationFailedEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The id and token are stored before CodeSentEvent fires, so a handler can read both as
        /// soon as it runs.
        /// </summary>
        public override void OnCodeSent(string verificationId, PhoneAuthProvider.ForceResendingToken forceResendingToken)
        {
            base.OnCodeSent(verificationId, forceResendingToken);
            mVerificationId = verificationId;
            mResendToken = forceResendingToken;
            CodeSentEvent?.Invoke(this, new EventArgs());
        }
    }
}
