/*
 * Runs the game's screen flow as a state machine over State, with a stack of menu GameObjects of
 * which only the top one is active. SetState empties the stack and pushes the menu for the new
 * state. Update turns Cancel presses into pops or pauses, and advances the state whenever the
 * stack has emptied, so closing a state's menu is what moves the game on. In POSTGAME it also has
 * ObjectiveManager and TerrainManager load the next scenario.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class Master : MonoBehaviour
{
    public static Master Instance;
    public GameObject Title;
    public GameObject MainMenu;
    public GameObject PauseMenu;
    public GameObject ObjectiveDialog;
    public GameObject CompletionDialog;
    public GameObject EndgameDialog;
    public GameObject HUD;

    /// <summary>
    /// Set only by PushPauseMenu, and cleared when the last menu is popped.
    /// </summary>
    public bool paused;

    public enum State
    {
        TITLE,
        MAINMENU,
        PREGAME,
        GAME,
        POSTGAME,
        ENDGAME
    }

    private State _currentState;
    public State CurrentState
    {
        get { return _currentState; }
    }

    private Stack<GameObject> menuStack = new Stack<GameObject>();

    /// <summary>
    /// Chooses what ClickRestart rebuilds.
    /// </summary>
    private bool sandbox;

    /// <summary>
    /// A second Master in the scene throws rather than replacing Instance.
    /// </summary>
    void Awake()
    {
        if(Instance == null)
            Instance = this;
        else
            throw new ApplicationException("Expected singleton: " + GetType());
    }

    void Start()
    {
        SetState(State.TITLE);
    }

    public void SetState(State s)
    {
        // Popping everything first also resets paused, because PopMenu clears it when the stack
        // empties. ENDGAME pushes nothing here; its dialog is pushed by the caller.
        PopAllMenus();
        HUD.SetActive(false);

        switch(s)
        {
        case State.TITLE:
            PushMenu(Title);
            break;
        case State.MAINMENU:
            PushMenu(MainMenu);
            break;
        case State.PREGAME:
            PushMenu(ObjectiveDialog);
            break;
        case State.GAME:
            HUD.SetActive(true);
            break;
        case State.POSTGAME:
            PushMenu(CompletionDialog);
            break;
        }

        _currentState = s;
    }

    void Update()
    {
        // In GAME, Cancel toggles the pause menu. In other states it closes the top menu, which
        // the checks below treat as leaving that state.
        if(Input.GetButtonDown("Cancel"))
            switch(CurrentState)
            {
                case State.GAME:
                    if(paused)
                        PopMenu();
                    else
                        Pause();
                break;
                default:
                    PopMenu();
                break;
            }

        switch(CurrentState)
        {
            case State.TITLE:
            if(IsStackEmpty())
                SetState(State.MAINMENU);
            break;
            case State.MAINMENU:
            // Closing the main menu simply shows it again.
            if(IsStackEmpty())
                SetState(State.MAINMENU);
            break;

            case State.PREGAME:
            if(IsStackEmpty())
                SetState(State.GAME);
            break;
            case State.GAME:
            break;
            case State.POSTGAME:
            if(IsStackEmpty())
            {
                // SetState(PREGAME) pushes the objective dialog before SetNextScenario loads the
                // next scenario and writes that scenario's intro into the dialog.
                SetState(State.PREGAME);
                TerrainManager.Instance.ClearTerrain();

                if(!ObjectiveManager.Instance.SetNextScenario())
                {
                    // SetState(ENDGAME) pushes no menu. Without this push, the ENDGAME check on
                    // the next frame would find an empty stack and go straight to TITLE.
                    SetState(State.ENDGAME);
                    PushMenu(EndgameDialog);
                }
            }
            break;

            case State.ENDGAME:
            if(IsStackEmpty())
            {
                SetState(State.TITLE);
            }
            break;

            default:
            throw new Exception("Unknown state: " + CurrentState);
        }
    }

    public bool IsStackEmpty()
    {
        return menuStack.Count == 0;
    }

    public void Pause()
    {
        PushPauseMenu(PauseMenu);
    }

    public void PushPauseMenu(GameObject menu)
    {
        if(paused)
        {
            return;
        }

        paused = true;
        PushMenu(menu);
    }

    public void PushMenu(GameObject menu)
    {
        //stop the screen from dimming
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The previous top is hidden so that only one menu shows; it stays on the stack and
        // reappears when the new menu is popped.
        if(menuStack.Count > 0)
        {
            menuStack.Peek().SetActive(false);
        }

        menu.SetActive(true);
        menuStack.Push(menu);
    }

    public void PopMenu()
    {
        if(menuStack.Count > 0)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null); // otherwise selected is disabled

            menuStack.Peek().SetActive(false);
            menuStack.Pop();
            if(menuStack.Count > 0)
                menuStack.Peek().SetActive(true);
            else //if all menus are closed
            {
                //Allow the screen to dim
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                // Closing the last menu always unpauses, even if the menu popped was not the pause
                // menu.
                paused = false;
            }
        }
    }

    public void PopAllMenus()
    {
        while(menuStack.Count > 0)
            PopMenu();
    }

    public void ClickNextState()
    {
        // Relies on the declaration order of State; for example, PREGAME + 1 is GAME.
        SetState(CurrentState + 1);
    }

    public void ClickScenario()
    {
        sandbox = false;

        PopAllMenus();
        ObjectiveManager.Instance.InitScenario();
    }

    public void ClickSandbox()
    {
        // generate random terrain
        sandbox = true;

        PopAllMenus();
        ObjectiveManager.Instance.InitSandbox();
    }

    public void ClickExit()
    {
        Application.Quit();
    }

    public void ClickRestart()
    {
        PopAllMenus();

        // A sandbox restart rolls new random terrain, while a scenario restart reloads
        // CurrentScenario.
        if(sandbox)
            ObjectiveManager.Instance.InitSandbox();
        else
            ObjectiveManager.Instance.ResetScenario();
    }    

    public void ClickMainMenu()
    {
        SetState(State.MAINMENU);
    }
}
