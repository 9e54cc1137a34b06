using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
using I2.Loc;
using UnityEditor.SceneManagement;
using UnityEditor.Events;
#endif

[ExecuteInEditMode]
public class VictoryCrewScene : MonoBehaviour {
	public Animator	crewSceneAnimator;
	public Transform brakerHolder;		
	public Transform boomboomHolder;
	public Transform dozerHolder;
	public Transform professorHolder;
	
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef brakerRef;
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef boomboomRef;
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef dozerRef;
	[UniqueIDRefFilter(typeof(PlayerThrowable))]
	public UniqueIDRef professorRef;
	
	private GameObject braker;
	private GameObject boomboom;
	private GameObject dozer;
	private GameObject professor;

	

	void Start(){
		braker = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(brakerRef).GetCharacterModel().GetModel(Vector3.zero, brakerHolder);
       	braker.hideFlags |= HideFlags.DontSave;
		braker.transform.localPosition = Vector3.zero;
		braker.transform.localRotation = Quaternion.identity;
		braker.SetAllLayers(this.gameObject.layer);
        
        boomboom = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(boomboomRef).GetCharacterModel().GetModel(Vector3.zero, boomboomHolder);
        boomboom.hideFlags |= HideFlags.DontSave;
		boomboom.transform.localPosition = Vector3.zero;
		boomboom.transform.localRotation = Quaternion.identity;
		boomboom.SetAllLayers(this.gameObject.layer);
		boomboom.GetComponent<Animator>().applyRootMotion = true;
		
        dozer = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(dozerRef).GetCharacterModel().GetModel(Vector3.zero, dozerHolder);
        dozer.hideFlags |= HideFlags.DontSave;
		dozer.transform.localPosition = Vector3.zero;
		dozer.transform.localRotation = Quaternion.identity;
		dozer.SetAllLayers(this.gameObject.layer);
        
        professor = DataManager.Instance.LoadObjectSYNC<PlayerThrowable>(professorRef).GetCharacterModel().GetModel(Vector3.zero, professorHolder);
        professor.hideFlags |= HideFlags.DontSave;
		professor.transform.localPosition = Vector3.zero;
		professor.transform.localRotation = Quaternion.identity;
		professor.SetAllLayers(this.gameObject.layer);
		
		GetComponent<RawImage>().enabled = !Application.isPlaying;
	}
	    
    
    public void Trigger () {
		braker.GetComponent<Animator>().SetTrigger("Victory");
		boomboom.GetComponent<Animator>().SetTrigger("Victory");
		dozer.GetComponent<Animator>().SetTrigger("Victory");
		professor.GetComponent<Animator>().SetTrigger("Victory");
		StartCoroutine(WaitEndOfFrame());
	}
	
	IEnumerator WaitEndOfFrame() {
		yield return new WaitForEndOfFrame();
		crewSceneAnimator.enabled = true;
		GetComponent<RawImage>().enabled = true;
	}
}
