/*
 * Shows a list of navigation step strings in a full-screen dialog with a close button.
 * OnCreateView binds the list and context given to the constructor to an
 * ExpressNavigationStepAdapter on the ListView. The close button raises NavigationStepCancelled
 * and leaves closing the dialog to the handler.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using ExpressDriver.Adapter;
using System;
using System.Collections.Generic;

namespace ExpressDriver.Fragments
{
    public class ExpressNavigationStepFragment : DialogFragment
    {

        /// <summary>
        /// Passed to the adapter as given; it is null when the parameterless constructor was used.
        /// </summary>
        private List<string> StepList;
        private ListView navigationStepsList;
        private ExpressNavigationStepAdapter navigationStepViewAdapter;
        /// <summary>
        /// Context supplied by whoever creates the fragment; it is passed to the adapter instead of
        /// the fragment's own Activity.
        /// </summary>
        private Context context;

        public event EventHandler NavigationStepCancelled;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A recreated dialog has lost what its constructor was given and the host's
            // handlers, so it closes.
            if (savedInstanceState != null)
            {
                Dismiss();
            }
        }

        /// <summary>
        /// The system recreates the fragment through this constructor after a rotation or a
        /// process restore; OnCreate then closes it.
        /// </summary>
        public ExpressNavigationStepFragment() : this(null, null)
        {
        }

        public ExpressNavigationStepFragment(Context context, List<string> steps)
        {
            StepList = steps;
            this.context = context;
        }

        public override void OnStart()
        {
            base.OnStart();
            // safety check
            Dialog?.Window?.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;

            try
            {
                view = inflater.Inflate(Resource.Layout.navigationStepsView, container, false);

                // A new adapter is built each time the view is created, over the same StepList
                // reference.
                navigationStepViewAdapter = new ExpressNavigationStepAdapter(context, StepList);

                navigationStepsList = view.FindViewById<ListView>(Resource.Id.navigationSteps);
                navigationStepsList.Adapter = navigationStepViewAdapter;

                Button btnCloseDlg = view.FindViewById<Button>(Resource.Id.btnCloseDlg);
                btnCloseDlg.Click += BtnCloseDlg_Click;
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center, and the view inflated so far, or null, is
                // returned.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return view;
        }

        /// <summary>
        /// Only raises the event; the fragment does not dismiss itself.
        /// </summary>
        private void BtnCloseDlg_Click(object sender, EventArgs e)
        {
            NavigationStepCancelled?.Invoke(this, new EventArgs());
        }
    }
}
