using System;

namespace Garletor.Core.FileCheck.Tests
{
    /// <summary>
    /// The stand-in component beside the tests, and the numbers it was built for.
    /// </summary>
    internal static class StandIn
    {
        public static readonly string Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libfilechk.so");

        public static ProductInfo ProductInfo()
        {
            return new ProductInfo { ProductId = 4711, X = 7, Y = 13, Z = 97 };
        }

        public static Product NodeLock()
        {
            return new Product(new NodeLockFileCheck(Path, false), ProductInfo());
        }

        public static Product Network()
        {
            return new Product(new NetworkFileCheck(Path, "LICSERVER"), ProductInfo());
        }
    }
}
