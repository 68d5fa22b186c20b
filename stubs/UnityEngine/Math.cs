// Stand-in for the engine's math (UnityEngine): Vector2, Vector3, Quaternion, Mathf, Color, Random
// and LayerMask, with the engine's meanings: left-handed, y up, z forward, angles in degrees.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float pX, float pY)
        {
            x = pX;
            y = pY;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float pX, float pY, float pZ)
        {
            x = pX;
            y = pY;
            z = pZ;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public void Normalize()
        {
            this = normalized;
        }

        public static Vector3 operator +(Vector3 pA, Vector3 pB) => new Vector3(pA.x + pB.x, pA.y + pB.y, pA.z + pB.z);
        public static Vector3 operator -(Vector3 pA, Vector3 pB) => new Vector3(pA.x - pB.x, pA.y - pB.y, pA.z - pB.z);
        public static Vector3 operator -(Vector3 pA) => new Vector3(-pA.x, -pA.y, -pA.z);
        public static Vector3 operator *(Vector3 pA, float pD) => new Vector3(pA.x * pD, pA.y * pD, pA.z * pD);
        public static Vector3 operator *(float pD, Vector3 pA) => pA * pD;
        public static Vector3 operator /(Vector3 pA, float pD) => new Vector3(pA.x / pD, pA.y / pD, pA.z / pD);
        public static bool operator ==(Vector3 pA, Vector3 pB) => (pA - pB).magnitude < 1e-5f;
        public static bool operator !=(Vector3 pA, Vector3 pB) => !(pA == pB);
        public override bool Equals(object pOther) => pOther is Vector3 vOther && this == vOther;
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public static float Dot(Vector3 pA, Vector3 pB) => pA.x * pB.x + pA.y * pB.y + pA.z * pB.z;
        public static Vector3 Cross(Vector3 pA, Vector3 pB) => new Vector3(pA.y * pB.z - pA.z * pB.y, pA.z * pB.x - pA.x * pB.z, pA.x * pB.y - pA.y * pB.x);
        public static Vector3 Scale(Vector3 pA, Vector3 pB) => new Vector3(pA.x * pB.x, pA.y * pB.y, pA.z * pB.z);
        public static float Distance(Vector3 pA, Vector3 pB) => (pA - pB).magnitude;
        public static Vector3 Lerp(Vector3 pA, Vector3 pB, float pT) => pA + (pB - pA) * Mathf.Clamp01(pT);

        public static float Angle(Vector3 pFrom, Vector3 pTo)
        {
            float vDenominator = pFrom.magnitude * pTo.magnitude;
            if (vDenominator < 1e-15f)
                return 0;
            return MathF.Acos(Mathf.Clamp(Dot(pFrom, pTo) / vDenominator, -1, 1)) * Mathf.Rad2Deg;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float pX, float pY, float pZ, float pW)
        {
            x = pX;
            y = pY;
            z = pZ;
            w = pW;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion pA, Quaternion pB) => new Quaternion(
            pA.w * pB.x + pA.x * pB.w + pA.y * pB.z - pA.z * pB.y,
            pA.w * pB.y + pA.y * pB.w + pA.z * pB.x - pA.x * pB.z,
            pA.w * pB.z + pA.z * pB.w + pA.x * pB.y - pA.y * pB.x,
            pA.w * pB.w - pA.x * pB.x - pA.y * pB.y - pA.z * pB.z);

        public static Vector3 operator *(Quaternion pQ, Vector3 pV)
        {
            // v + 2w(q x v) + 2q x (q x v)
            Vector3 vAxis = new Vector3(pQ.x, pQ.y, pQ.z);
            Vector3 vT = Vector3.Cross(vAxis, pV) * 2;
            return pV + vT * pQ.w + Vector3.Cross(vAxis, vT);
        }

        public static Quaternion Inverse(Quaternion pQ) => new Quaternion(-pQ.x, -pQ.y, -pQ.z, pQ.w);

        public static Quaternion AngleAxis(float pAngle, Vector3 pAxis)
        {
            Vector3 vAxis = pAxis.normalized;
            float vHalf = pAngle * Mathf.Deg2Rad / 2;
            float vSin = MathF.Sin(vHalf);
            return new Quaternion(vAxis.x * vSin, vAxis.y * vSin, vAxis.z * vSin, MathF.Cos(vHalf));
        }

        // Turns about z, then x, then y
        public static Quaternion Euler(float pX, float pY, float pZ) =>
            AngleAxis(pY, Vector3.up) * AngleAxis(pX, Vector3.right) * AngleAxis(pZ, Vector3.forward);

        public static Quaternion Euler(Vector3 pAngles) => Euler(pAngles.x, pAngles.y, pAngles.z);

        public Vector3 eulerAngles
        {
            get
            {
                float vM12 = 2 * (y * z - w * x);
                float vX = MathF.Asin(Mathf.Clamp(-vM12, -1, 1));
                float vY, vZ;
                if (MathF.Abs(vM12) < 0.9999f)
                {
                    vY = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                    vZ = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                }
                else
                {
                    vY = MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                    vZ = 0;
                }
                return new Vector3(Wrap(vX * Mathf.Rad2Deg), Wrap(vY * Mathf.Rad2Deg), Wrap(vZ * Mathf.Rad2Deg));
            }
        }

        static float Wrap(float pAngle) => (pAngle % 360 + 360) % 360;

        public static Quaternion LookRotation(Vector3 pForward, Vector3 pUp)
        {
            Vector3 vForward = pForward.normalized;
            // Unity also logs that the viewing vector is zero before returning identity; this stub
            // returns identity with no log.
            if (vForward == Vector3.zero)
                return identity;
            Vector3 vRight = Vector3.Cross(pUp, vForward).normalized;
            if (vRight == Vector3.zero)
                vRight = Vector3.Cross(Vector3.forward, vForward).normalized;
            Vector3 vUp = Vector3.Cross(vForward, vRight);

            // Rotation matrix with the columns right, up, forward
            float vTrace = vRight.x + vUp.y + vForward.z;
            if (vTrace > 0)
            {
                float vS = MathF.Sqrt(vTrace + 1) * 2;
                return new Quaternion((vUp.z - vForward.y) / vS, (vForward.x - vRight.z) / vS, (vRight.y - vUp.x) / vS, vS / 4);
            }
            if (vRight.x > vUp.y && vRight.x > vForward.z)
            {
                float vS = MathF.Sqrt(1 + vRight.x - vUp.y - vForward.z) * 2;
                return new Quaternion(vS / 4, (vUp.x + vRight.y) / vS, (vForward.x + vRight.z) / vS, (vUp.z - vForward.y) / vS);
            }
            if (vUp.y > vForward.z)
            {
                float vS = MathF.Sqrt(1 + vUp.y - vRight.x - vForward.z) * 2;
                return new Quaternion((vUp.x + vRight.y) / vS, vS / 4, (vForward.y + vUp.z) / vS, (vForward.x - vRight.z) / vS);
            }
            float vW = MathF.Sqrt(1 + vForward.z - vRight.x - vUp.y) * 2;
            return new Quaternion((vForward.x + vRight.z) / vW, (vForward.y + vUp.z) / vW, vW / 4, (vRight.y - vUp.x) / vW);
        }

        public static Quaternion LookRotation(Vector3 pForward) => LookRotation(pForward, Vector3.up);

        public static Quaternion FromToRotation(Vector3 pFrom, Vector3 pTo)
        {
            Vector3 vAxis = Vector3.Cross(pFrom, pTo);
            float vAngle = Vector3.Angle(pFrom, pTo);
            if (vAxis.magnitude < 1e-6f)
            {
                if (vAngle < 90)
                    return identity;
                // Opposite directions: half a turn about any perpendicular axis
                vAxis = Vector3.Cross(pFrom, Vector3.right);
                if (vAxis.magnitude < 1e-6f)
                    vAxis = Vector3.Cross(pFrom, Vector3.up);
            }
            return AngleAxis(vAngle, vAxis);
        }

        public static Quaternion Lerp(Quaternion pA, Quaternion pB, float pT)
        {
            pT = Mathf.Clamp01(pT);
            float vSign = pA.x * pB.x + pA.y * pB.y + pA.z * pB.z + pA.w * pB.w < 0 ? -1 : 1;
            Quaternion vQ = new Quaternion(
                pA.x + (vSign * pB.x - pA.x) * pT, pA.y + (vSign * pB.y - pA.y) * pT,
                pA.z + (vSign * pB.z - pA.z) * pT, pA.w + (vSign * pB.w - pA.w) * pT);
            float vLength = MathF.Sqrt(vQ.x * vQ.x + vQ.y * vQ.y + vQ.z * vQ.z + vQ.w * vQ.w);
            return new Quaternion(vQ.x / vLength, vQ.y / vLength, vQ.z / vLength, vQ.w / vLength);
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180;
        public const float Rad2Deg = 180 / PI;

        public static float Sin(float pF) => MathF.Sin(pF);
        public static float Clamp(float pValue, float pMin, float pMax) => pValue < pMin ? pMin : pValue > pMax ? pMax : pValue;
        public static float Clamp01(float pValue) => Clamp(pValue, 0, 1);
        public static float Lerp(float pA, float pB, float pT) => pA + (pB - pA) * Clamp01(pT);
        public static int FloorToInt(float pF) => (int)MathF.Floor(pF);
        public static float Sign(float pF) => pF >= 0 ? 1 : -1;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float pR, float pG, float pB, float pA = 1)
        {
            r = pR;
            g = pG;
            b = pB;
            a = pA;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Random
    {
        /// <summary>
        /// System.Random replaces Unity's generator, so Unity's sequences are not reproduced and
        /// there is no InitState to seed it.
        /// </summary>
        static readonly System.Random _random = new System.Random();

        // The int form leaves out its max
        public static int Range(int pMin, int pMax) => _random.Next(pMin, pMax);
        /// <summary>
        /// Unity's float form can return pMax; NextDouble stays below 1, so here pMax is, apart
        /// from float rounding, never returned.
        /// </summary>
        public static float Range(float pMin, float pMax) => pMin + (float)_random.NextDouble() * (pMax - pMin);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask pMask) => pMask.value;
        public static implicit operator LayerMask(int pValue) => new LayerMask { value = pValue };
    }
}
