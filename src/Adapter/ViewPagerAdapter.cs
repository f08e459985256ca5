/*
 * Supplies fragments and their tab titles to a pager from two parallel lists. AddFragment appends
 * to both, so index i in each list describes the same page, and Count comes from the fragment list
 * alone.
 */
using System.Collections.Generic;

using AndroidX.Fragment.App;

namespace ExpressDriver.Adapter
{
    public class ViewPagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// Both lists have public setters and must stay the same length, since
        /// GetPageTitleFormatted indexes the names with the fragment position.
        /// </summary>
        public List<Fragment> fragments { get; set; }
        public List<string> fragmentNames { get; set; }
        public ViewPagerAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
            fragments = new List<Fragment>();
            fragmentNames = new List<string>();
        }

        public void AddFragment(Fragment fragment, string name)
        {
            fragments.Add(fragment);
            fragmentNames.Add(name);
        }

        public override int Count => fragments.Count;

        public override Fragment GetItem(int position)
        {
            return fragments[position];
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(fragmentNames[position]);
        }
    }
}
