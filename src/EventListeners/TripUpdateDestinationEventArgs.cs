/*
 * Carries a trip's new destination coordinates, address and status to event handlers.
 */
using System;

namespace ExpressDriver.EventListeners
{
	public class TripUpdateDestinationEventArgs : EventArgs
    {
        public double DestinationLat { get; set; }
		public double DestinationLng { get; set; }
		public string DestinationAddress { get; set; }
		public string Status { get; set; }
    }
}
