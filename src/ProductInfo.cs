using System;

namespace Garletor.Core.FileCheck
{
	/// <summary>
	/// Holds the customer and product numbers and the X, Y and Z values that feed the log on and
	/// log off checksum handshake.
	/// </summary>
	public class ProductInfo
	{
		#region Private fields

	    private const Int64 DefaultGarletorCustomerNumber = 1510;
        private static readonly Random _random = new Random((int) DateTime.Now.Ticks);
		private Int64 _customerNumber = DefaultGarletorCustomerNumber;

		#endregion

		/// <summary>
		/// The customer number
		/// </summary>
		public Int64 CustomerNumber
		{
			get { return _customerNumber; }
			set{ _customerNumber = value;}
		}

		///<summary>
		///The product ID
		///</summary>
		public Int64 ProductId { get; set; }

		/// <summary>
		/// X value used for file check
		/// </summary>
		public Int64 X { get; set;}

		/// <summary>
		/// Y value used for file check
		/// </summary>
		public Int64 Y { get; set; }

		/// <summary>
		/// Z Value used for file check
		/// </summary>
		public Int64 Z { get; set; }

		public Int64 GenerateRandomValue(Int32 min, Int32 max)
		{
            // X equal to zero turns randomisation off and yields 0. The upper bound is exclusive,
            // as with Random.Next.
            return X != 0 ? _random.Next(min, max) : 0;
		}

		public Int32 CalculateOffset(long random)
		{
            // The modulus binds before the addition. With X=1, Y=2, Z=3 and random=5, this gives 1
            // + (10 % 3) = 2. Z must be non-zero whenever X is non-zero.
            return X != 0 ? (Int32)(X + (random*Y)%Z) : 0;
		}

	    public long CalculateChecksum(long random)
        {
            // Worked example with X=1, Y=2, Z=3 and random=5: first=2+(5%3)=4, second=2+3=5,
            // third=4*2=8, fourth=6. The sum is 23, and 23 % 10000 = 23. The result is always
            // below 10000 for non-negative inputs.
            var firstTerm = (Y + ((random * X) % Z));
            var secondTerm = ((X * Y) + (Z * X));
            var thirdTerm = ((Z + X) * Y);
            var fourthTerm = (X * Y * Z);

            var things = firstTerm + secondTerm + thirdTerm + fourthTerm;

            // Apply final possible modulus
            return things % (Int64)(Math.Pow(10, 4));
        }
	}
}
