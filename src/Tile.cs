/*
 * Represents one board square. It links to the next square, records which stone occupies it, and
 * knows whether it is a rosette; its kind (start, end, sideline or middle) comes from its
 * transform tag. When nextTile has more than one entry, the current player's id picks the branch,
 * so each player follows its own path. It plays tap or slide sounds when a stone arrives and shows
 * a danger number in a child Text. It can also clone itself as a raised temporary tile that is
 * destroyed when a stone leaves it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tile : MonoBehaviour
{

    [SerializeField] Tile[] nextTile;
    const int UNOCCUPIED = -1;

    const string START_TILE = "Start Tile";
    const string SIDELINE_TILE = "Sideline Tile";
    const string MIDDLE_TILE = "Middle Tile";
    const string END_TILE = "End Tile";

    [SerializeField] bool isRosette;

    StateManager stateManager;

    public enum SoundType { TAP, SLIDE, JUMP, SILENT}

    [SerializeField] PlayerStone occupier;

    [SerializeField] AudioClip[] tapSound;
    [SerializeField] AudioClip[] slideSound;

    private bool isTemporary;

    Text dangerValue;
    AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();
        // Expects the second child to hold a child with a Text component, which displays the
        // danger value.
        dangerValue = transform.GetChild(1).transform.GetChild(0).GetComponent<Text>();
        audioSource = Camera.main.GetComponent<AudioSource>();
    }

    // Update is called onve per frame
    void Update()
    {

    }

    AudioClip SelectNewSound(AudioClip[] collection)
    {
        if (collection.Length == 0)
        { return null; }
        else
        {
            return collection[Random.Range(0, collection.Length)];
        }
    }

    private void PlayAudioClipFrom(AudioClip[] collection)
    {
        audioSource.clip = SelectNewSound(collection);
        // A random pitch between 0.8 and 1.2 makes repeated clips sound different from each other.
        audioSource.pitch = UnityEngine.Random.Range(.8f, 1.2f);
        audioSource.Play();
    }

    public bool Occupied()
    {
        return (occupier != null);
    }

    public bool OccupiedByFriend(PlayerStone friend)
    {
        return (Occupied() && (occupier.GetPlayerId() == friend.GetPlayerId()));
    }

    public bool OccupiedByEnemyOf(PlayerStone friend)
    {
        // Any occupier whose player id differs from friend's counts as an enemy.
        return (Occupied() && (!(occupier.GetPlayerId() == friend.GetPlayerId())));
    }

    public bool IsStartTile()
    {
        return (this.transform.tag == START_TILE);
    }

    public bool IsEndTile()
    {
        return (this.transform.tag == END_TILE);
    }

    public bool IsRosette()
    {
        return isRosette;
    }

    public bool IsSideline()
    {
        return (this.transform.tag == SIDELINE_TILE);
    }

    public bool IsMiddleTile()
    {
        return (this.transform.tag == MIDDLE_TILE);
    }


    public void Occupy(PlayerStone stone)
    {
        occupier = stone;
    }

    public PlayerStone GetOccupier()
    {
        return occupier;
    }

    public void Vacate()
    {
        occupier = null;
    }

    public void ExpireIfTemporary()
    {
        if (IsTemporary())
        {
            Destroy(this.gameObject);
        }
    }


    /// <summary>
    /// With two entries and current player 1, it returns nextTile[1]. A single entry is shared by
    /// both players, and an empty array returns null.
    /// </summary>
    public Tile GetNextTile()
    {
        if (nextTile.Length > 1)
        {
            return nextTile[stateManager.GetCurrentPlayerId()];
        }
        else if (nextTile.Length == 1)
        {
            return nextTile[0];
        }
        return null;
    }

    public void SetTemporary(bool state)
    {
        isTemporary = state;
    }
    public bool IsTemporary()
    {
        return isTemporary;
    }

    public void TransitionIn(PlayerStone stone, SoundType soundType)
    {
        // Temporary tiles make no sound.
        if (IsTemporary()) { return; }

        if (PrefsController.PlaySoundEffects() == false) { return; }

        // JUMP and SILENT have no case here, so they play nothing.
        switch (soundType)
        {

            case SoundType.TAP:
                PlayAudioClipFrom(tapSound);
                break;


            case SoundType.SLIDE:
                PlayAudioClipFrom(slideSound);
                break;

        }


    }

    public void TransitionOut(PlayerStone stone)
    {
        ExpireIfTemporary();
    }

    public void ShowDangerValue(float d)
    {
        // Values below 0.01 clear the text, while 0.456 is shown as "0.46".
        if (d >= 0.01f)
        {
            dangerValue.text = d.ToString("F2");
        }
        else
        {
            dangerValue.text = "";
        }
    }

    public Tile InstantiateTemporaryCopy()
    {
        // The clone is parented under this tile and copies its serialized fields, such as occupier
        // and nextTile. It is marked temporary so it is destroyed when a stone leaves it.
        Tile ghostTile = Instantiate(this, this.transform);
        ghostTile.SetTemporary(true);

        ghostTile.transform.position = this.transform.position + new Vector3(0, 1.0f, 0);
        // Placed 1 unit above the original, with its first child hidden.
        ghostTile.transform.GetChild(0).gameObject.SetActive(false);

        return ghostTile;
    }

}
