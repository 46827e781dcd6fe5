/*
 * Loads the licensing component named by the first argument, or libfilechk.so beside the
 * executable, and prints the licence status, mode and the computer and installation ids for fixed
 * product numbers. The check is handed to the Product, which is disposed when the using block
 * ends, after the licence is returned.
 */
using System;
using System.IO;
using Garletor.Core.FileCheck;

namespace Example
{
    /// <summary>
    /// Asks the licensing component for this product's licence: Example [component [server]].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var component = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libfilechk.so");
            // The numbers that the stand-in component was built for.
            var productInfo = new ProductInfo { ProductId = 4711, X = 7, Y = 13, Z = 97 };
            // A second argument is taken as a licence server's name; without one, the licence is
            // looked for on this computer.
            IFileCheck fileCheck = args.Length > 1
                ? (IFileCheck)new NetworkFileCheck(component, args[1])
                : new NodeLockFileCheck(component, false);

            using (var product = new Product(fileCheck, productInfo))
            {
                var license = product.GetLicenseWithoutConsumingSeatsOrUsages();
                Console.WriteLine("Status: " + license.Status);
                Console.WriteLine("Mode: " + license.Mode);
                Console.WriteLine("Computer id: " + product.GetComputerID());
                Console.WriteLine("Installation id: " + product.GetInstallationID());
                product.ReturnLicense();
            }
        }
    }
}
