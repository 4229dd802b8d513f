/*
 * Declares an empty, non-static class with no members.
 */
using UnityEngine;

public class TransformExtentions
{
	
}
