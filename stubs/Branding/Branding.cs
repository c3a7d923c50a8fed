/*
 * Stand-in for the Branding library: the one brand that this build carries, a retail download
 * of the standard product, in place of the brand that a release is built with.
 */
namespace Branding
{
    public static class BrandingControl
    {
        public static string ShortName = "talnenia";
        public static string ECommID = "CEE849E6-38B8-4228-B8C7-722E8B6379F5";
        // The ProductId of InstallerCommon.Brand.Products.SMStd.
        public static string ProductID = "6D864955-8203-4F40-85C7-0BE16794DCAD";
        public static string Department = "retail";
        public static string Partner = "talnenia";
        public static string Channel = "download";
        public static string Campaign = "";
        public static string Language = "en-us";
    }
}
