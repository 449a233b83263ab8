using UnityEngine;

namespace WorkForHire.Utils;

public static class Utils
{
	// Puts the object on the arc from start to end that peaks height above the straight line at t = 0.5.
	public static void MoveParabola(GameObject obj, Vector3 start, Vector3 end, float height, float t, bool faceTravel)
	{
		Vector3 position = Vector3.Lerp(start, end, t) + Vector3.up * (4f * height * t * (1f - t));
		Vector3 travel = position - obj.transform.position;
		if (faceTravel && travel.magnitude > 0f)
			obj.transform.forward = travel.normalized;
		obj.transform.position = position;
	}
}
