using UnityEngine;

/// <summary>
/// Fills a fixed pool of opponent slots; a name takes the first hidden slot, and names beyond the
/// pool size are dropped without notice.
/// </summary>
public class OpponentManager : MonoBehaviour
{
    [SerializeField]
    private OpponentDisplay[] opponents;
    [SerializeField]
    private LobbyManager lobbyManager;

    private void Start()
    {
        ResetPlayerList();
    }

    public void ResetPlayerList()
    {
        foreach (OpponentDisplay opponent in opponents)
        {
            opponent.HideBusyIcon();
            opponent.HideWithoutAnimation();
        }
    }

    /// <summary>
    /// Each call fills at most one slot, so listing a name twice shows it twice.
    /// </summary>
    public void ShowPlayer(string name, bool isBusy)
    {
        foreach (OpponentDisplay opponent in opponents)
        {
            if (!opponent.IsVisible())
            {
                opponent.UpdatePlayerName(name);
                opponent.Show();

                // The local player's own entry is highlighted and never gets a busy icon, even
                // when isBusy is true.
                if (name == lobbyManager.GetUsername())
                {
                    // If the name matches your username, then highlight and move on.
                    opponent.Highlight();
                    return;
                }
                else if (isBusy)
                {
                    // Otherwise, if opponent is busy, show busy symbol.
                    opponent.ShowBusyIcon();
                    return;
                }

                // And finally, if this is an opponent who's available, show that they're not busy.
                opponent.HideBusyIcon();
                return;
            }
        }
    }

    public string GetSelectedOpponent()
    {
        foreach (OpponentDisplay opponent in opponents)
        {
            if (opponent.isSelected)
            {
                return opponent.GetPlayerName();
            }
        }

        // An empty string means no opponent is selected.
        return "";
    }

    public int GetInvitingPlayerID()
    {
        return lobbyManager.GetPlayerID();
    }

    public int GetOpponentID()
    {
        // Assumes exactly two player IDs: 0 maps to 1 and 1 maps to 0.
        return (GetInvitingPlayerID() + 1) % 2;
    }
}
