using System;

namespace dortelor.tech {

	/// <summary>
	/// Example of implementation of IRandom.
	/// </summary>
	public class sysRandom : IRandom {
	
		private Random rng;

        /// <summary>
		/// Instance initialiser.
        /// </summary>
        public sysRandom() {
			// Without a seed the sequence differs from run to run.
			rng = new Random();
		}

        /// <summary>
		/// Instance initialiser.
        /// </summary>
        public sysRandom(int seed) {
			// The same seed always gives the same sequence, which makes random outcomes
			// repeatable.
			rng = new Random(seed);
		}

	    /// <summary>
		/// Gets a random floating point number in the range [0.0, 1.0).
	    /// </summary>
        public override double NextDouble() {
            return rng.NextDouble();
		}

	}

}
