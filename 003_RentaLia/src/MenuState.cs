using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UniqueID))]
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public abstract class MenuState : MonoBehaviour
{
    [HideInInspector]
    public MenuStateMachine menuStateMachine;
    public bool rightPanel;

    protected void Start()
    {
        StartMenu();
    }

    public void Init(MenuStateMachine stateMachine, bool attemptStateRestoration, params object[] parameters)
    {
        menuStateMachine = stateMachine;
        #if UNITY_EDITOR
        if (menuStateMachine == null)
        {
            return;
        }
        #endif
        if (!attemptStateRestoration || !InitMenuWithPreviousState())
        {
            InitMenu(parameters);
        }
    }

    protected virtual void InitMenu(params object[] parameters)
    {
    }

    protected virtual bool InitMenuWithPreviousState()
    {
        return false;
    }

    protected virtual void StartMenu()
    {
    }

    protected Coroutine StartMenuCoroutine(IEnumerator enumerator)
    {
        return StartCoroutine(enumerator);
    }

    public void ChangeMenu(string newMenuName, bool attemptStateRestoration, params object[] parameters)
    {
        menuStateMachine.ChangeMenu(newMenuName, attemptStateRestoration, null, parameters);
    }

    public void ChangeMenu(string newMenuName, bool attemptStateRestoration, Coroutine menuCoroutine, params object[] parameters)
    {
        menuStateMachine.ChangeMenu(newMenuName, attemptStateRestoration, menuCoroutine, parameters);
    }

    public virtual void Close()
    {
        menuStateMachine.Close();
    }

    public virtual void Back()
    {
    }

    public virtual void OnMenuOut()
    {
    }
}
