/*
 * Carries a trip's status and its fare amount to event handlers.
 */
using System;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using Firebase.Database;

namespace ExpressDriver.EventListeners
{
	public class TripUpdatesEventArgs : EventArgs
    {
        public string Status { get; set; }
		public double Fares { get; set; }
	}
}
