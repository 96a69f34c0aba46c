using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyManager : MonoBehaviour
{
    [SerializeField] private Canvas lobbyUI; // DI
    [SerializeField] private StateManager stateManager; // DI
    [SerializeField] private OptionsManager optionsManager; // DI
    [SerializeField] private NetworkManager networkManager; // DI
    [SerializeField] private Button playButton; // DI
    [SerializeField] private GameObject usernameField; // DI
    [SerializeField] TextMeshProUGUI releaseNumber; // DI


    private string opponentName;

    private OpponentDisplay opponentSelected; // Which opponent has been selected to play against
    private int playerNumber; // Color selected to play as, 0 = 1P, 1 = 2P

    /// <summary>
    /// NetworkManager.UpdateUsername also uses this minimum, so names shorter than it never reach
    /// the server.
    /// </summary>
    public const int minNameLength = 2; // Minimum name length > 0
    public const string ComputerPlayerName = "Computer"; // Special name that should be excluded from being valid

    void Start()
    {
        releaseNumber.text = "Version " + Application.version;
        SetUsername(stateManager.RetrieveLobbyUsername());
        DisablePlayButton();
        stateManager.PauseGame(true);
        optionsManager.HideOptionsAndGamePlay();
    }

    /// <summary>
    /// The button is disabled first and re-enabled only when the name is long enough, is not
    /// "Computer", and an opponent is selected. Any failed check leaves it off.
    /// </summary>
    public void VerifyReadyToPlay()
    {

        string username = GetUsername();

        DisablePlayButton();

        if (username.Length >= minNameLength && username != ComputerPlayerName) // Username is valid
        {
            networkManager.UpdateUsername(username);
            stateManager.StoreLobbyUsername(username);

            if (opponentSelected) // Opponent is selected
            {
                SetOpponentName(opponentSelected.GetPlayerName());
                EnablePlayButton();
            }
        }
    }

    private void EnablePlayButton()
    {
        // Both the enabled flag and the label alpha change, so the dimmed 0.2 look always matches
        // a button that ignores clicks.
        playButton.enabled = true;
        playButton.GetComponentInChildren<TextMeshProUGUI>().alpha = 1f;
    }

    private void DisablePlayButton()
    {
        playButton.GetComponentInChildren<TextMeshProUGUI>().alpha = 0.2f;
        playButton.enabled = false;
    }


    public void SelectOpponent(OpponentDisplay sender)
    {
        foreach (OpponentDisplay od in lobbyUI.GetComponentsInChildren<OpponentDisplay>())
        {
            // Only the clicked display can become selected, and every other one is cleared, so at
            // most one opponent is marked. Clicking the marked one again unselects it.
            if (od == sender && od.GetPlayerName() != GetUsername() && !od.isBusy) // Cannot select playing with yourself or someone who is busy
            {
                if (od.isSelected) // is already selected, so toggle off
                {
                    od.HideSelectedIcon();
                    opponentSelected = null;
                }
                else
                {
                    od.ShowSelectedIcon();
                    opponentSelected = sender;
                }
            }
            else
            {
                od.HideSelectedIcon();
                // A cleared mark must not leave its opponent selected for Play.
                if (od == opponentSelected) { opponentSelected = null; }
            }

            VerifyReadyToPlay();
        }
    }

    public void SelectPieceColor(TMP_Dropdown dropdown)
    {
        playerNumber = dropdown.value;
    }

    public string GetUsername()
    {
        return usernameField.GetComponent<TMP_InputField>().text;
    }

    private void SetUsername(string username)
    {
        usernameField.GetComponent<TMP_InputField>().text = username;
    }

    public string GetOpponentname()
    {
        return opponentName;
    }

    /// <summary>
    /// playerNumber 0 makes the local user player 1, and anything else makes them player 2. The
    /// opponent counts as the computer only when its name equals ComputerPlayerName exactly.
    /// </summary>
    private void ConfigurePlayers()
    {
        if (playerNumber == 0) // username is p1, opponent is p2
        {
            Debug.Log("CONFIGURE PLAYER 0: P1 = " + GetUsername() + ", P2 = " + opponentName);
            stateManager.UpdatePlayer1Name(GetUsername());
            stateManager.UpdatePlayer2Name(opponentName);
            stateManager.UpdatePlayer1Type(0); // 0 is human, 1 is computer, 2 is multiplayer

            // Update player 2
            if (opponentName == ComputerPlayerName)
            {
                stateManager.UpdatePlayer2Type(1); // computer
            }
            else
            {
                stateManager.UpdatePlayer2Type(2); // multiplayer
            }
            
            
        }
        else // Opponent is p1, username is p2
        {
            Debug.Log("CONFIGURE PLAYER 1: P1 = " + opponentName + ", P2 = " + GetUsername());
            stateManager.UpdatePlayer2Name(GetUsername());
            stateManager.UpdatePlayer1Name(opponentName);
            stateManager.UpdatePlayer2Type(0); // 0 is human, 1 is computer, 2 is multiplayer

            // Update player 1
            if (opponentName == ComputerPlayerName)
            {
                stateManager.UpdatePlayer1Type(1); // computer
            }
            else
            {
                stateManager.UpdatePlayer1Type(2); // multiplayer
            }
        }

        // Disconnect 
        if (opponentName == ComputerPlayerName)
        {
            // Local play
            networkManager.Disconnect();
        }
    }

    private void ConfigureView()
    {
        Camera.main.GetComponent<ViewSwitcher>().SwitchToViewForPlayer(playerNumber);
    }

    public void SetOpponentName(string name)
    {
        opponentName = name;
    }

    public int GetPlayerID()
    {
        return playerNumber;
    }

    public void SetPlayerID(int id)
    {
        playerNumber = id;
    }

    /// <summary>
    /// Players and view are configured before unpausing, so play never starts with stale names or
    /// types.
    /// </summary>
    public void PlayGame()
    {
        ConfigurePlayers();
        ConfigureView();
        optionsManager.HideOptions();
        stateManager.UnpauseGame();
    }
}
