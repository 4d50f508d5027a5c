/*
 * Kinds of object, with explicit values 0–3 so the stored numbers stay fixed even if members are
 * reordered.
 */
using UnityEngine;

public enum ObjectType{
	Item = 0,
	Melee = 1,
	Ranged = 2,
	Bucket = 3,
}
