/*
 * Static major, minor and build numbers that VersionString joins into text such as 0.8.0.
 */
namespace TeldaLin
{
    public class Version
    {
        public static int major = 0;
        public static int minor = 8;
        public static int build = 0;

        public static string VersionString()
        {
            return major.ToString() + "." + minor.ToString() + "." + build.ToString();
        }
    }
}
