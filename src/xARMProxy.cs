/*
 * Empty component that also runs in edit mode; it holds no data or logic.
 */
using UnityEngine;

[ExecuteInEditMode]
public class xARMProxy : MonoBehaviour {
}
