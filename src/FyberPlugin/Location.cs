/*
 * Holds a geographic point as longitude and latitude, both stored as doubles.
 */
namespace FyberPlugin
{
    public class Location
    {
        public double Long { get; set; }
        public double Lat { get; set; }
    }
}
