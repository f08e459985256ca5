/*
 * Shows navigation step strings, which may contain HTML markup, as plain text in list rows. Each
 * string is parsed with HtmlCompat and turned back into a string, so the tags are removed and no
 * styling is kept. Rows are reused from convertView, and the text is set again on every call.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Microsoft.AppCenter.Crashes;

using AndroidX.Core.Text;
using Android.OS;

namespace ExpressDriver.Adapter
{
    public class ExpressNavigationStepAdapter : BaseAdapter<string>
    {
        List<string> datasource;
        Context context;

        public ExpressNavigationStepAdapter(Context context, List<string> data)
        {
            this.context = context;
            this.datasource = data;
        }

        public override string this[int position]
        {
            get { return datasource[position]; }
        }
        public override int Count
        {
            get { return datasource.Count; }
        }
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View view = convertView;
            try
            {
                if (view == null)  // otherwise create a new one
                    view = LayoutInflater.From(context).Inflate(
                        Resource.Layout.navigation_step_recyclerview_item, null, false);
                string item = datasource[position];

                TextView txtNavigationStepText = (TextView)view.FindViewById(Resource.Id.txtNavigationStepText);
                // From Android N the legacy mode flag is passed; older versions use the CSS colors
                // option instead. Either way only the text of the parsed result is shown.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    txtNavigationStepText.Text = HtmlCompat.FromHtml(item, HtmlCompat.FromHtmlModeLegacy).ToString();
                }
                else
                {
                    txtNavigationStepText.Text = HtmlCompat.FromHtml(item, HtmlCompat.FromHtmlOptionUseCssColors).ToString();
                }
            }
            catch (Exception ex)
            {
                // A failed bind is only reported, and the row is still returned.
                Crashes.TrackError(ex);
            }
            return view;
        }
    }
}
