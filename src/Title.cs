using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Title screen controller: runs the title menu, starts the game and asks for confirmations.
/// </summary>
public class Title : MonoBehaviour
{
    [SerializeField] private TextPanel confirmationPanel;
    [SerializeField] private Title_Menu_Console menu;
    [SerializeField] private MewGamePanel mewGamePanel;

    void Start()
    {
        var saveManager = Game.instance.saveManager;
        menu.Init();
        menu.OnNormalNewGameSelect += () => {
            saveManager.Reset();
            StartGame(false);
        };
        menu.OnNormalContinueSelect += () => Continue(false);
        menu.OnMewNewGameSelect += () => mewGamePanel.Show();
        menu.OnMewContinueSelect += () => Continue(true);
        // Settings opens the system menu, as the settings button does.
        menu.OnSettingsSelect += () => Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_PAUSE });
        // The menu hears the player only while neither the bonus game panel nor a confirmation is open.
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(_ => !mewGamePanel.gameObject.activeSelf && !confirmationPanel.gameObject.activeSelf)
            .Subscribe(menu.HandlePlayerAction).AddTo(this);
    }

    /// <summary>
    /// Loads the normal or the bonus save and starts it; a greyed-out continue (no such save) does
    /// nothing.
    /// </summary>
    private void Continue(bool isMewGame)
    {
        var saveManager = Game.instance.saveManager;
        if (isMewGame ? !saveManager.HasSavedMewGame() : !saveManager.HasSavedGame())
        {
            return;
        }
        saveManager.LoadSavedGame(isMewGame ? SaveManager.MEW_SAVE_FILE_NAME : SaveManager.SAVE_FILE_NAME);
        StartGame(isMewGame);
    }

    /// <summary>
    /// Goes to the world map with the game state already loaded or reset, then starts the game
    /// there: saving is switched on and the current quest is restored and run.
    /// </summary>
    public void StartGame(bool isMewGame)
    {
        Game.instance.gameData.mew.isMewGame = isMewGame;

        Game.instance.sceneManager.ChangeScene(GardaroConstants.MainWorldMap, () => {
            Game.instance.gameData.system.GameStarted = true;
            Game.instance.questManager.ReloadQuest();
            Game.instance.questManager.RestartQuest();
        });
    }

    /// <summary>
    /// Shows the title, the message and the chosen modifiers, then waits for UI_YES (confirm) or
    /// UI_CLOSE (cancel).
    /// </summary>
    public void ShowMewConfirmationPanel(string title, MewGameModifiers modifiers, string message, Action onConfirm, Action onCancel)
    {
        var names = new List<string>();
        for (int i = 0; i <= (int)Mathf.Log(31, 2); i++)
        {
            var mod = (MewGameModifiers)(1 << i);
            if (MewGameManager.Instance.IsModifierEnabled(modifiers, mod))
            {
                names.Add(MewGameManager.Instance.GetModifierName(mod));
            }
        }
        confirmationPanel.SetData(title, names.Count > 0 ? message + "\n" + string.Join(", ", names.ToArray()) : message);
        confirmationPanel.gameObject.SetActive(true);

        var stream = Game.gameStream;
        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });
        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.UI_YES || a.type == PlayerAction.ActionType.UI_CLOSE)
            .Take(1)
            .Subscribe(a => {
                confirmationPanel.gameObject.SetActive(false);
                stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });
                if (a.type == PlayerAction.ActionType.UI_YES)
                {
                    if (onConfirm != null) onConfirm();
                }
                else if (onCancel != null)
                {
                    onCancel();
                }
            })
            .AddTo(this);
    }
}
