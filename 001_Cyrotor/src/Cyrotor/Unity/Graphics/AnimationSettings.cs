namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// How an animated value of an HxFx table varies over a particle's life; the table holds the
	/// type as an int.
	/// </summary>
	public static class AnimationSettings
	{
		public static class AnimationType
		{
			public const int Constant = 0;
			public const int AnimationCurve = 1;
			public const int ModulateCurve = 2;
			public const int RandomBetweenTwoCurves = 3;
			public const int GradientCurve = 4;
			public const int RandomBetweenTwoGradients = 5;
		}
	}
}
