namespace dortelor.tech {

	/// <summary>
	/// Source of random numbers. An implementation gives NextDouble; every other draw is made from it.
	/// </summary>
	public abstract class IRandom {

		/// <summary>
		/// Gets a random floating point number in the range [0.0, 1.0).
		/// </summary>
		public abstract double NextDouble();

		/// <summary>
		/// Gets a non-negative random integer, less than int.MaxValue.
		/// </summary>
		public int Next() {
			return Next( int.MaxValue );
		}

		/// <summary>
		/// Gets a random integer in the range [0, maxValue).
		/// </summary>
		public int Next( int maxValue ) {
			return (int)( NextDouble() * maxValue );
		}

		/// <summary>
		/// Gets a random integer in the range [minValue, maxValue).
		/// </summary>
		public int Next( int minValue, int maxValue ) {
			return minValue + Next( maxValue - minValue );
		}

		/// <summary>
		/// Gets a random floating point number in the range [0.0, 1.0). It is drawn on a grid of
		/// 2^24 steps, which float holds exactly, so rounding can never reach 1.0.
		/// </summary>
		public float NextFloat() {
			return Next( 1 << 24 ) / (float)( 1 << 24 );
		}

	}

}
