using UnityEngine;

public class FaceLocalDown : MonoBehaviour
{
	public Vector3 Axis = Vector3.right;

	private Quaternion _baseRotation;

	private void Start()
	{
		_baseRotation = base.transform.localRotation;
	}

	private void LateUpdate()
	{
		Quaternion quaternion = ((base.transform.parent == null) ? _baseRotation : (base.transform.parent.rotation * _baseRotation));
		Vector3 vector = quaternion * Vector3.forward;
		float num = Vector3.Angle(vector, Vector3.down);
		Quaternion quaternion2 = quaternion * Quaternion.AngleAxis(num, Axis);
		Quaternion quaternion3 = quaternion * Quaternion.AngleAxis(0f - num, Axis);
		quaternion = (((quaternion2 * Vector3.forward).y < (quaternion3 * Vector3.forward).y) ? quaternion2 : quaternion3);
		base.transform.rotation = quaternion;
	}
}
