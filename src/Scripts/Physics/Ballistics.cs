using System;
using UnityEngine;

namespace Melbetix.Unity.Physics
{
	public static class Ballistics
	{
		/// <summary>
		/// Calculates the launch angle given a launch speed and trajectory height. 
		/// Returns NaN if the speed cannot hit the desired height.
		/// </summary>
		/// <param name="distance">The horizontal distance to the target.</param>
		/// <param name="elevation">The vertical height to shoot to.</param>
		/// <param name="speed">The speed to launch the projectile at.</param>
		/// <param name="gravity">The acceleration due to gravity in units/s^2.</param>
		/// <param name="highArc">When 'true', the high launch trajectory is returned.</param>
		/// <returns>The launch angle, in radians.</returns>
		public static float CalculateLaunchAngle(float distance, float elevation, float speed, float gravity, bool highArc = true)
		{

			if (gravity <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}




			float speedSqr = speed * speed;
			float speedFour = speedSqr * speedSqr;
			float distSqr = distance * distance;
			float g = gravity;

			// This is the discriminant of tan θ = (v² ± √(v⁴ − g(gx² + 2yv²))) / (gx). E.g. v=10,
			// g=10, x=10, y=0 gives 10000 − 10·1000 = 0, so both arcs are atan2(100, 100) = 45°.
			float underRoot = speedFour - g * (g * distSqr + 2f * elevation * speedSqr);

			float root = Mathf.Sqrt(underRoot);
			// A negative discriminant gives NaN from Sqrt: this speed cannot reach the point.
			if (float.IsNaN(root))
			{
				return float.NaN;
			}

			if (highArc)
			{
				// Atan2 avoids dividing by g·distance, so a distance of 0 still yields an angle.
				return Mathf.Atan2(speedSqr + root, g * distance);
			}
			else
			{
				return Mathf.Atan2(speedSqr - root, g * distance);
			}
		}

		/// <summary>
		/// Calculates the launch speed given a launch angle and trajectory height. 
		/// Returns NaN if the speed cannot hit the desired height at the given angle.
		/// </summary>
		/// <param name="origin">The point of origin.</param>
		/// <param name="target">The target destination.</param>
		/// <param name="gravity">The acceleration due to gravity in units/s^2.</param>
		/// <param name="launchAngle">The angle to launch the projectile.</param>
		/// <param name="maxSpeed">The max speed that it is physically possible to leave the origin</param>
		/// <returns>The calculated launch speed</returns>
		public static float CalculateLaunchSpeed(Vector3 origin, Vector3 target, float gravity, float launchAngle, float maxSpeed)
		{

			if (gravity <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}


			Vector3 delta = target - origin;  // Source to target displacement delta.	
			float gravityValue = gravity;           // Downward acceleration.
			float sinTheta = Mathf.Sin(launchAngle);      // Launch angle's sine.
			float cosTheta = Mathf.Cos(launchAngle);      // Launch angle's cosine.

			// First calculate the y' component of the displacement delta.
			float targetY = -delta.y;

			// Now convert the displacement delta to just the XZ plane and 
			// calculate the x' component of the displacement delta.
			delta.y = 0f;
			float targetX = delta.magnitude;


			// Calculate next equation's denominator and exit early if zero
			// to avoid a divide by 0.
			float denominator = targetX * sinTheta / cosTheta + targetY;
			// The denominator is x·tanθ − Δy. Below 0.01 the angle's line does not clear the
			// target, so maxSpeed is returned. E.g. θ=45°, x=10, Δy=0, g=10 gives denominator 10
			// and speed 10·√(10/(2·0.5·10)) = 10.
			if (denominator < 0.01f) { return maxSpeed; }

			// Use the formula we derived in the explanation to return the 
			// launch speed for this angle (the final line is the same as 
			// dividing by the denominator we checked above).
			float result = targetX * Mathf.Sqrt(gravityValue / (2f * cosTheta * cosTheta * (targetX * sinTheta / cosTheta + targetY)));
			return Mathf.Min(maxSpeed, result);
		}

		/// <summary>
		/// Calculates the launch velocity given a target destination, time to target and gravity.
		/// </summary>
		/// <returns>The velocity for launch.</returns>
		/// <param name="origin">The point of origin.</param>
		/// <param name="target">The target destination.</param>
		/// <param name="gravity">The acceleration due to gravity in units/s^2.</param>
		/// <param name="timeToTarget">The amount of time that it should take to reach the target position.</param>
		public static Vector3 CalculateLaunchVelocity(Vector3 origin, Vector3 target, float gravity, float timeToTarget)
		{

			if (gravity <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}


			Vector3 delta = target - origin;    // Source to target displacement delta.
			Vector3 deltaXZ = delta;          // Displacement delta in XZ plane.

			// Convert displacement delta to XZ plane and calculate Y and XZ 
			// components which are neeeded for next bit of math.
			deltaXZ.y = 0f;
			float deltaY = delta.y;

			// These lines are straight from the explanation.
			float timeToTargetYZ = timeToTarget;
			// From Δy = vy·t − ½gt². E.g. Δy=0, t=2, g=10 gives vy=10. timeToTarget must be
			// non-zero.
			float magY = deltaY / timeToTargetYZ + 0.5f * gravity * timeToTargetYZ;
			float magXZ = deltaXZ.magnitude / timeToTargetYZ;

			// Calculate a direction for the XZ plane, then scale by the magnitude.
			Vector3 dirXZ = deltaXZ.normalized;
			dirXZ *= magXZ;

			// Set the Y component of our direction and return.
			dirXZ.y = magY;
			return dirXZ;
		}

		/// <summary>
		/// Calculates the launch velocity given a final height, minimum and maximum speeds, and gravity.
		/// </summary>
		/// <returns>The velocity for launch.</returns>
		public static Vector3 CalculateLaunchVelocity(Vector3 origin, Vector3 target, float gravity, float minSpeed, float maxSpeed, bool highArc = true)
		{

			if (gravity <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}

			if (minSpeed > maxSpeed)
			{
				throw new ArgumentException("minSpeed must be less than or equal to maxSpeed", "minSpeed");
			}

			// calculate the vertical height and the horizontal distance to get to the target
			Vector3 diff = target - origin;
			float height = diff.y;
			diff.y = 0;
			float distance = diff.magnitude;

			// first attempt the minimum speed
			float speed = minSpeed;

			// calculate the launch angle for that speed to cover the distance and height
			float angle = CalculateLaunchAngle(distance, height, speed, gravity, highArc);
			// Speed rises in steps of 1 until an angle exists or maxSpeed is reached. If even
			// maxSpeed fails, the angle stays NaN and so does the result.
			while (float.IsNaN(angle) && speed < maxSpeed)
			{
				speed = Mathf.Min(speed + 1.0f, maxSpeed);
				angle = CalculateLaunchAngle(distance, height, speed, gravity, highArc);
			}

			// forward vector of the target
			Quaternion direction = diff.sqrMagnitude > 0 ? Quaternion.LookRotation(diff) : Quaternion.identity;

			// Rotating about Vector3.left pitches forward upward for a positive angle.
			return direction * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.left) * Vector3.forward * speed;
		}

		/// <summary>
		/// Calculates the speed of the launch needed to reach a given height with the specified gravity. 
		/// When jumping straight up this provides the inital vertical speed needed to achive the height.
		/// 
		/// This is useful for hopping (but not walking) off of curved surfaces, 
		/// for instance when a monster dies at the top of the tower and we don't want it to fly off the top.
		/// </summary>
		/// <param name="desiredHeight">The desired vertical height.</param>
		/// <param name="gravity">The acceleration due to gravity in units/s^2.</param>
		/// <returns>The vertical speed genereated by the jump.</returns>
		public static float CalculateVerticalSpeed(float desiredHeight, float gravity)
		{

			if (gravity <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}

			if (desiredHeight < 0f)
			{
				throw new ArgumentException("Height must be positive", "desiredHeight");
			}

			// v = √(2gh). E.g. h=5, g=10 gives 10.
			return Mathf.Sqrt(2f * desiredHeight * gravity);
		}

		public static float CalculateVerticalHeight(float speed, float acceleration)
		{

			if (acceleration <= 0f)
			{
				throw new ArgumentException("Gravity must be a positive float value defined in units/s^2", "acceleration");
			}

			if (speed < 0f)
			{
				throw new ArgumentException("Speed must be positive", "speed");
			}

			// The inverse of CalculateVerticalSpeed, h = v²/(2a). E.g. v=10, a=10 gives 5.
			return (speed * speed) / (2f * acceleration);
		}
	}
}
