namespace dortelor.tech {

	/// <summary>
	/// The game's random generator. A seeded one repeats its sequence for the same seed.
	/// </summary>
	public class hhRandom : sysRandom {

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhRandom() {
		}

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhRandom( int seed ) : base( seed ) {
		}

	}

}
