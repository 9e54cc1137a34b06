/*
 * Exposes the gold, energy and diamonds objects through a static instance assigned in Awake.
 */
using UnityEngine;

public class InventoryTypes : MonoBehaviour
{
    public GameObject gold, energy, diamonds;
    
    public static InventoryTypes instance;
    
    private void Awake()
    {
        instance = this;
    }
}
