/*
 * Links an anchor to its counterpart, which Become3d uses before searching.
 */
using UnityEngine;

public class Become3dPointer : MonoBehaviour
{

    public GameObject OtherAnchor;
}
