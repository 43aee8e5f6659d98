// Stand-in for XNA Framework 3.1: the math types that WC3d calls, computed for real
// (matrices through System.Numerics, which uses XNA's row-vector convention).
using System;
using System.Numerics;

namespace Microsoft.Xna.Framework
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero
		{
			get { return new Vector2(0, 0); }
		}

		public static Vector2 operator *(Vector2 value, float scale)
		{
			return new Vector2(value.X * scale, value.Y * scale);
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(float value) : this(value, value, value) { }

		public Vector3(Vector2 value, float z) : this(value.X, value.Y, z) { }

		public static Vector3 Up
		{
			get { return new Vector3(0, 1, 0); }
		}

		public static Vector3 Backward
		{
			get { return new Vector3(0, 0, 1); }
		}

		public static Vector3 Min(Vector3 value1, Vector3 value2)
		{
			return new Vector3(Math.Min(value1.X, value2.X), Math.Min(value1.Y, value2.Y), Math.Min(value1.Z, value2.Z));
		}

		public static Vector3 Max(Vector3 value1, Vector3 value2)
		{
			return new Vector3(Math.Max(value1.X, value2.X), Math.Max(value1.Y, value2.Y), Math.Max(value1.Z, value2.Z));
		}

		internal System.Numerics.Vector3 ToNumerics()
		{
			return new System.Numerics.Vector3(X, Y, Z);
		}
	}

	public struct Matrix
	{
		/// <summary>
		/// The sixteen elements are held in one System.Numerics matrix, unlike XNA, whose Matrix
		/// exposes them as public fields M11 to M44.
		/// </summary>
		internal Matrix4x4 Value;

		internal Matrix(Matrix4x4 aValue)
		{
			Value = aValue;
		}

		public static Matrix Identity
		{
			get { return new Matrix(Matrix4x4.Identity); }
		}

		public static Matrix CreateScale(float xScale, float yScale, float zScale)
		{
			return new Matrix(Matrix4x4.CreateScale(xScale, yScale, zScale));
		}

		public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
		{
			return new Matrix(Matrix4x4.CreateTranslation(xPosition, yPosition, zPosition));
		}

		public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			return new Matrix(Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
		}

		public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			return new Matrix(Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
		}

		public static Matrix operator *(Matrix matrix1, Matrix matrix2)
		{
			return new Matrix(matrix1.Value * matrix2.Value);
		}
	}

	public static class MathHelper
	{
		public static float ToRadians(float degrees)
		{
			return (float)(degrees * Math.PI / 180);
		}
	}

	public struct BoundingBox
	{
		public Vector3 Min;
		public Vector3 Max;

		public BoundingBox(Vector3 min, Vector3 max)
		{
			Min = min;
			Max = max;
		}
	}
}
