/*
 * ProductInformation holds the identity of the running program, and Product.Information exposes
 * one shared instance. That instance starts as a placeholder with product 0, null texts and
 * DateTime.MinValue. Construct replaces it whole, so anything read before Construct sees the
 * placeholder.
 */
using System;

namespace IXRARIX.Core.Licensing
{
    /// <summary>
    /// What the running program is; set once at startup by Product.Construct.
    /// </summary>
    public class ProductInformation
    {
        /// <summary>
        /// Internal, so code outside this assembly gets instances only through Product.
        /// </summary>
        internal ProductInformation(IXRARIXProduct product, string name, int major, string buildNumber, DateTime releaseDate, string updateID)
        {
            P = product;
            Name = name;
            Major = major;
            BuildNumber = buildNumber;
            ReleaseDate = releaseDate;
            UpdateID = updateID;
        }

        public IXRARIXProduct P { get; }
        public string Name { get; }
        public int Major { get; }
        public string MajorVersion => Major.ToString();
        public string BuildNumber { get; }
        public DateTime ReleaseDate { get; }
        public string UpdateID { get; }
        public int IXRARIXCustomerProductID => (int)P;
        /// <summary>
        /// Name "App" with Major 5 gives "App 5"; the placeholder, with a null Name, gives " 0".
        /// </summary>
        public string ProductNameAndVersion => $"{Name} {Major}";
        public string ProductBuild => $"{Name} {BuildNumber}";
    }

    public static class Product
    {
        /// <summary>
        /// The literal 0 converts to the enum without a cast.
        /// </summary>
        public static ProductInformation Information { get; private set; } = new ProductInformation(0, null, 0, null, DateTime.MinValue, null);

        public static void Construct(IXRARIXProduct product, string name, int major, string buildNumber, DateTime releaseDate, string updateID)
        {
            Information = new ProductInformation(product, name, major, buildNumber, releaseDate, updateID);
        }
    }
}
