/*
 * Sets the attached ValueRoller to the total star count from LevelDataObject.
 */
using UnityEngine;

public class SyncStars : MonoBehaviour 
{
	void Start()
	{
		UpdateStars();
	}
	
	public void UpdateStars()
	{
		gameObject.GetComponent<ValueRoller>().DisplayValue = LevelDataObject.GetAllStars(true);
	}
}
