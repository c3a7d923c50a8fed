/*
 * Stand-in for Brand of the InstallerSMUD library: the brand that an installer carries, and the
 * products of the family with their display names and ids.
 */
namespace InstallerCommon
{
    public class Brand
    {
        public string ShortName { get; set; }
        public string EcommID { get; set; }
        public string ProductID { get; set; }
        public string Department { get; set; }
        public string Partner { get; set; }
        public string Channel { get; set; }
        public string Campaign { get; set; }
        public string Language { get; set; }
        public string SourceCode { get; set; }
        public string SerialKey { get; set; }

        public class Product
        {
            public string Name { get; private set; }
            public string ProductId { get; private set; }

            public Product(string name, string productId)
            {
                Name = name;
                ProductId = productId;
            }
        }

        public static class Products
        {
            public static readonly Product SMStd = new Product("System Mechanic", "6D864955-8203-4F40-85C7-0BE16794DCAD");
            public static readonly Product PrivacyGuardian = new Product("Privacy Guardian", "50B27EEE-3796-4217-8E90-3AC01DB03590");
            public static readonly Product MalwareKiller = new Product("Malware Killer", "84D85E51-5B6A-4473-B5B8-EC9EDEEB2D76");
            public static readonly Product DriveScrubber = new Product("DriveScrubber", "FCDA2109-35DC-4DF3-B100-EB138EF84413");
            public static readonly Product SearchAndRecover = new Product("Search and Recover", "CA86CD34-ACA9-496A-BF53-5B3D53B0769D");
            public static readonly Product SystemShield = new Product("System Shield", "99F1208B-E9C7-4F00-93A4-EC47CF4169B8");
            public static readonly Product SystemCheckup = new Product("System Checkup", "DDC9C6C1-C363-4342-8097-0803480CC95B");
        }
    }
}
