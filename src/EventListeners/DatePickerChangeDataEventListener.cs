/*
 * Receives the date chosen in an Android date picker dialog, stores the picker, year, month and
 * day on properties, then raises DataChange so a subscriber can read them; the month keeps
 * Android's zero-based numbering.
 */
using System;
using Android.App;
using Android.Widget;

namespace ExpressDriver.EventListeners
{
    public class DatePickerChangeDataEventListener : Java.Lang.Object,DatePickerDialog.IOnDateSetListener
    {
        public event EventHandler DataChange;
        public DatePicker DatePickerView { get; set; }
        public int SelectedYear { get; set; }
        public int SelectedMonth { get; set; }
        public int SelectedDayOfMonth { get; set; }
        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            DatePickerView = view;
            SelectedYear = year;
            SelectedMonth = month;
            SelectedDayOfMonth = dayOfMonth;
            DataChange?.Invoke(this, new EventArgs());
        }
    }
}
