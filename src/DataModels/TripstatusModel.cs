/*
 * Pairs a trip status code with its readable description.
 */
namespace ExpressDriver.DataModels
{
    public class TripstatusModel
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
