/*
 * Provides concrete tween types for float, Unity vectors, Color and Quaternion by passing each
 * type's interpolation function to the generic Tween base.
 */
using UnityEngine;

namespace TinyTween
{
    public class FloatTween : Tween<float>
    {
        static readonly LerpFunc<float> LerpFunc = LerpFloat;

        public FloatTween() : base(LerpFunc)
        {
        }

        /// <summary>
        /// This is an unclamped linear blend: start 2, end 6 and progress 0.25 give 2 + 4 × 0.25 =
        /// 3, and a progress above 1 overshoots.
        /// </summary>
        private static float LerpFloat(float start, float end, float progress)
        {
            return start + (end - start)*progress;
        }
    }

    public class Vector2Tween : Tween<Vector2>
    {
        /// <summary>
        /// The Unity Lerp methods used by these types clamp progress to the range 0 to 1, unlike
        /// LerpFloat.
        /// </summary>
        static readonly LerpFunc<Vector2> LerpFunc = Vector2.Lerp;

        public Vector2Tween() : base(LerpFunc)
        {
        }
    }

    public class Vector3Tween : Tween<Vector3>
    {
        static readonly LerpFunc<Vector3> LerpFunc = Vector3.Lerp;

        public Vector3Tween() : base(LerpFunc)
        {
        }
    }

    public class Vector4Tween : Tween<Vector4>
    {
        static readonly LerpFunc<Vector4> LerpFunc = Vector4.Lerp;

        public Vector4Tween() : base(LerpFunc)
        {
        }
    }

    public class ColorTween : Tween<Color>
    {
        static readonly LerpFunc<Color> LerpFunc = Color.Lerp;

        public ColorTween() : base(LerpFunc)
        {
        }
    }

    public class QuaternionTween : Tween<Quaternion>
    {
        /// <summary>
        /// Quaternion.Lerp blends components and normalises the result, so unlike Slerp it does not
        /// turn at a constant angular speed.
        /// </summary>
        static readonly LerpFunc<Quaternion> LerpFunc = Quaternion.Lerp;

        public QuaternionTween() : base(LerpFunc)
        {
        }
    }
}
