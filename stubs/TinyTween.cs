// Stand-in for the base of the TinyTween library, whose typed tweens live in src/TinyTween.
using System;

namespace TinyTween
{
	public delegate T LerpFunc<T>(T start, T end, float progress);

	public static class ScaleFuncs
	{
		public static readonly Func<float, float> Linear = p => p;
		public static float SineEaseIn(float p) { return 1 - (float)Math.Cos(p * Math.PI / 2); }
		public static float SineEaseOut(float p) { return (float)Math.Sin(p * Math.PI / 2); }
		public static float CubicEaseOut(float p) { p -= 1; return p * p * p + 1; }
	}

	public class Tween<T>
	{
		readonly LerpFunc<T> lerp;
		T start, end;
		float duration, elapsed;
		Func<float, float> scale;

		public Tween(LerpFunc<T> lerpFunc) { lerp = lerpFunc; }

		public T CurrentValue { get; private set; }

		public void Start(T start, T end, float duration, Func<float, float> scaleFunc)
		{
			this.start = start;
			this.end = end;
			this.duration = duration;
			scale = scaleFunc;
			elapsed = 0;
			Update(0);
		}

		public void Update(float elapsedTime)
		{
			elapsed = Math.Min(elapsed + elapsedTime, duration);
			// A duration of zero or less gives the end value here, whereas TinyTween's Start
			// throws for a duration that is not positive.
			CurrentValue = lerp(start, end, scale(duration > 0 ? elapsed / duration : 1));
		}
	}
}
