// Stand-in for the engine's maths types (vectors, quaternions, colours, bounds, planes, Mathf, Random).
// Only the members that the game and its start call.
using System;

namespace UnityEngine{

	public enum Space { World, Self }

	public struct Vector2{

		public float x;
		public float y;

		public Vector2(float x, float y){ this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0, 0); } }

	}

	public struct Vector3{

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a){ return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d){ return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a){ return a * d; }
		public static Vector3 operator /(Vector3 a, float d){ return new Vector3(a.x / d, a.y / d, a.z / d); }
		// As in the engine, two vectors are equal when they are closer than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b){ return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b){ return !(a == b); }
		public override bool Equals(object other){ return other is Vector3 && this == (Vector3)other; }
		public override int GetHashCode(){ return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
		public override string ToString(){ return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ", " + z.ToString("0.00") + ")"; }

		public static Vector3 Scale(Vector3 a, Vector3 b){ return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static float Dot(Vector3 a, Vector3 b){ return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b){ return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Distance(Vector3 a, Vector3 b){ return (a - b).magnitude; }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t){ return a + (b - a) * Mathf.Clamp01(t); }
		public static Vector3 Min(Vector3 a, Vector3 b){ return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		public static Vector3 Max(Vector3 a, Vector3 b){ return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

	}

	public struct Quaternion{

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w){ this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b){
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v){
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public static Quaternion Inverse(Quaternion q){ return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		/// <summary>Degrees, applied as the engine does: around Z, then X, then Y.</summary>
		public static Quaternion Euler(float x, float y, float z){
			return Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
		}

		public static Quaternion Euler(Vector3 angles){ return Euler(angles.x, angles.y, angles.z); }

		private static Quaternion Axis(float ax, float ay, float az, float degrees){
			float half = degrees * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 up){
			Vector3 f = forward.normalized;
			Vector3 r = Vector3.Cross(up, f).normalized;
			if(f == Vector3.zero) return identity;
			if(r == Vector3.zero) r = Vector3.Cross(Vector3.forward, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			float trace = r.x + u.y + f.z;
			if(trace > 0){
				float s = (float)Math.Sqrt(trace + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}else if(r.x > u.y && r.x > f.z){
				float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}else if(u.y > f.z){
				float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}else{
				float s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
				return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
			}
		}

		public static Quaternion LookRotation(Vector3 forward){ return LookRotation(forward, Vector3.up); }

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t){
			t = Mathf.Clamp01(t);
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if(dot < 0){ dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
			float wa = 1 - t, wb = t;
			if(dot < 0.9995f){
				float angle = (float)Math.Acos(dot);
				float sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin(wa * angle) / sin;
				wb = (float)Math.Sin(wb * angle) / sin;
			}
			Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
			float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

	}

	public struct Color{

		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a){ this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1){}

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }

		public static Color Lerp(Color from, Color to, float t){
			t = Mathf.Clamp01(t);
			return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
		}

	}

	public struct Bounds{

		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size){ this.center = center; extents = size * 0.5f; }

		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		/// <summary>The smallest box around the points (not an engine member).</summary>
		public static Bounds Around(Vector3[] points){
			if(points.Length == 0) return new Bounds();
			Vector3 min = points[0], max = points[0];
			foreach(Vector3 p in points){ min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
			return new Bounds((min + max) * 0.5f, max - min);
		}

	}

	public struct Plane{

		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint){ normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

	}

	public static class GeometryUtility{

		/// <summary>The six planes of the camera's view, their normals pointing inward.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera){
			Transform t = camera.transform;
			Vector3 p = t.position, f = t.rotation * Vector3.forward, r = t.rotation * Vector3.right, u = t.rotation * Vector3.up;
			float tanV = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tanH = tanV * camera.aspect;
			return new Plane[]{
				new Plane(f * tanH + r, p), new Plane(f * tanH - r, p),
				new Plane(f * tanV + u, p), new Plane(f * tanV - u, p),
				new Plane(f, p + f * camera.nearClipPlane), new Plane(-f, p + f * camera.farClipPlane) };
		}

		/// <summary>False when the box lies wholly behind any plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds){
			foreach(Plane plane in planes){
				Vector3 n = plane.normal, e = bounds.extents;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if(Vector3.Dot(n, bounds.center) + plane.distance + reach < 0) return false;
			}
			return true;
		}

	}

	public static class Mathf{

		public const float Deg2Rad = (float)(Math.PI / 180);

		public static float Sin(float f){ return (float)Math.Sin(f); }
		public static float Cos(float f){ return (float)Math.Cos(f); }
		public static float Abs(float f){ return Math.Abs(f); }
		public static float Pow(float f, float p){ return (float)Math.Pow(f, p); }
		public static float Round(float f){ return (float)Math.Round(f); }
		public static float Floor(float f){ return (float)Math.Floor(f); }
		public static float Ceil(float f){ return (float)Math.Ceiling(f); }
		public static float Clamp(float value, float min, float max){ return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value){ return Clamp(value, 0, 1); }
		public static float Lerp(float a, float b, float t){ return a + (b - a) * Clamp01(t); }

		private static int[] Permutation;

		/// <summary>2D gradient noise, about 0 to 1, smooth between whole-number lattice points.</summary>
		public static float PerlinNoise(float x, float y){
			if(Permutation == null){
				System.Random shuffle = new System.Random(0);
				int[] p = new int[256];
				for(int i = 0; i < 256; i++) p[i] = i;
				for(int i = 255; i > 0; i--){ int j = shuffle.Next(i + 1); int swap = p[i]; p[i] = p[j]; p[j] = swap; }
				Permutation = new int[512];
				for(int i = 0; i < 512; i++) Permutation[i] = p[i & 255];
			}
			int xi = (int)Math.Floor(x) & 255, yi = (int)Math.Floor(y) & 255;
			float xf = x - (float)Math.Floor(x), yf = y - (float)Math.Floor(y);
			float u = Fade(xf), v = Fade(yf);
			int[] P = Permutation;
			float bottom = Lerp(Gradient(P[P[xi] + yi], xf, yf), Gradient(P[P[xi + 1] + yi], xf - 1, yf), u);
			float top = Lerp(Gradient(P[P[xi] + yi + 1], xf, yf - 1), Gradient(P[P[xi + 1] + yi + 1], xf - 1, yf - 1), u);
			return (bottom + (top - bottom) * v + 1) * 0.5f;
		}

		private static float Fade(float t){ return t * t * t * (t * (t * 6 - 15) + 10); }

		private static float Gradient(int hash, float x, float y){
			switch(hash & 3){
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				default: return -x - y;
			}
		}

	}

	public static class Random{

		private static System.Random Generator = new System.Random();

		public static void InitState(int seed){ Generator = new System.Random(seed); }

		/// <summary>
		/// Gives 0 up to but not including 1, because NextDouble never reaches 1, while the
		/// engine's value can also be exactly 1; so the float Range below never returns max.
		/// </summary>
		public static float value { get { return (float)Generator.NextDouble(); } }

		/// <summary>Whole numbers from min up to, not including, max.</summary>
		public static int Range(int min, int max){ return max <= min ? min : Generator.Next(min, max); }

		public static float Range(float min, float max){ return min + value * (max - min); }

	}

}
