using UnityEngine;

/// <summary>
/// This class is a simple marker component.
/// It does not require a collider or any geo.
/// </summary>
[ExecuteInEditMode]
public class LevelArea : MonoBehaviour
{
	
}
