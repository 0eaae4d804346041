namespace TopSolid.Kernel.DB.D3.Meshes
{
	/// <summary>
	/// This class coordinates the multiple class instances created for a TopSolid session.
	/// </summary>
	public static class Session
	{
		#region Methods

		/// <summary>
		/// Starts the session.
		/// </summary>
		public static void Start()
		{
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public static void End()
		{
		}

		#endregion
	}
}
