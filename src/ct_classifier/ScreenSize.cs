namespace ct_classifier
{
	/// <summary>
	/// Screen type of the full-screen result window; the number is the width of its lines.
	/// </summary>
	public enum ScreenSize
	{
		ScreenType_3 = 3
	}
}
