/*
 * Builds the server URLs the app calls: PathURL holds the base address, and ApiPathURL and
 * Obstacle append their paths to it on every read, so changing PathURL at runtime redirects both.
 */
using Xamarin.Forms;

namespace ITMSmobileApp.Models
{
    public class ApiPath
    {
        public static string PathURL = demoServer; 

        public static string demoServer
        {
            get
            {
                return "https://server.example:8087/";
            }
        }

        public static string ApiPathURL
        {
            get
            {
                return PathURL + "api/";
            }
        }

        public static string Obstacle
        {
            get
            {
                return PathURL + "api/Obstacle/";
            }
        }


        }
}
