/*
 * Measures how many world units one screen pixel spans at a given camera depth, and the
 * reciprocal.
 */
using UnityEngine;

public static class CameraExtension
{
	public static float UnitsPerPixel(this Camera cam, float z)
	{
		// Projects screen pixels (0,0) and (1,0) at distance z; a gap of 0.01 units gives
		// PixelsPerUnit 100.
		Vector3 a = cam.ScreenToWorldPoint(Vector3.zero + new Vector3(0f, 0f, z));
		Vector3 b = cam.ScreenToWorldPoint(Vector3.right + new Vector3(0f, 0f, z));
		return Vector3.Distance(a, b);
	}

	public static float PixelsPerUnit(this Camera cam, float z)
	{
		return 1f / UnitsPerPixel(cam, z);
	}
}
