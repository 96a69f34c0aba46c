/*
 * Rolls four two-sided dice, animates them and passes the result to the StateManager. RollDice
 * starts a roll only while the state manager is waiting for one. RollWithAnimation gets the values
 * from the server when playing online on this player's turn, or generates them locally otherwise.
 * While animating, Update flickers random die faces; when idle, it enables the roll button only
 * when a roll is awaited. ProcessRolledDice ends every roll: it shows the real faces, reports the
 * value and closes the roll phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiceRoller : MonoBehaviour
{
    [SerializeField] private Button caller;
    [SerializeField] private Sprite[] dieZero;
    [SerializeField] private Sprite[] dieOne;

    private DieSound[] diceSound;
    private float animationDuration = 0.5f;
    private float frameRate = 0.05f;
    private float elapsed;
    /// <summary>
    /// One entry per die, each 0 or 1, so totals range from 0 to 4. Each die is drawn by the child
    /// with the same index, so there must be at least as many children as values.
    /// </summary>
    private int[] diceValues;

    private StateManager stateManager;
    private NetworkManager networkManager;
    private bool animating = false;
    /// <summary>
    /// A value of 0 or more replaces the dice total for one roll and is then reset to −1.
    /// </summary>
    private int desiredValue = -1;

    // Start is called before the first frame update
    void Start()
    {
        this.diceValues = new int[4];
        stateManager = FindFirstObjectByType<StateManager>();
        networkManager = FindFirstObjectByType<NetworkManager>();
        this.diceSound = this.GetComponentsInChildren<DieSound>();

    }

    // Update is called once per frame
    void Update()
    {
        if (animating)
        {
            elapsed += Time.deltaTime;
            // Faces change only after more than frameRate seconds, so the flicker runs at a set
            // pace rather than every frame.
            if (elapsed > frameRate)
            {
                for (int i=0; i < diceValues.Length; i++)
                {
                    this.transform.GetChild(i).GetComponent<Image>().sprite = getRandomDieSprite();
                }
                elapsed = 0f;
            }
        } else {
            // While not animating, the button's state follows the state manager every frame.
            if (stateManager.IsWaitingForRoll())
            {
                this.EnableCaller();
            } else
            {
                this.DisableCaller();
            }
        }
    }
    
    private int generateRandomDieValue()
    {
        // Range with int bounds excludes the upper value, so this returns 0 or 1.
        return Random.Range(0, 2);
    }
 
    private Sprite getDieSprite(int v)
    {
        if (v == 0)
        {
            return dieZero[Random.Range(0, dieZero.Length)];
        }
        else
        {
            return dieOne[Random.Range(0, dieOne.Length)];
        }
    }

    private Sprite getRandomDieSprite()
    {
        int r = Random.Range(0, 2);
        return getDieSprite(r);
    }

    private bool DiceSoundsPlaying()
    {
        for (int i=0; i < this.diceSound.Length; i++)
        {
            if (this.diceSound[i].IsPlaying())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the sound or wait and the result handling without producing new values, so it shows
    /// whatever diceValues already holds, such as values passed in through SetDiceValues.
    /// </summary>
    public IEnumerator PlayAnimation()
    {
        animating = true;
        if (PrefsController.PlaySoundEffects())
        {
            for (int i = 0; i < this.diceSound.Length; i++)
            {
                this.diceSound[i].Play();
            }
        }
        if (PrefsController.PlaySoundEffects())
        {
            yield return new WaitWhile(() => this.DiceSoundsPlaying());
        } else
        {
            yield return new WaitForSeconds(stateManager.RelativeDuration(this.animationDuration));
        }
        this.ProcessRolledDice();
    }

    public IEnumerator RollWithAnimation()
    {
        animating = true;
        if (PrefsController.PlaySoundEffects())
        {
            for (int i = 0; i < this.diceSound.Length; i++)
            {
                this.diceSound[i].Play();
            }
        }
        // Online, when it is not this player's turn, no values are fetched or generated here, and
        // the existing diceValues are shown.
        if (this.stateManager.PlayOnline())
        {
            // Client is in charge of requesting a new dice roll
            if (this.stateManager.MyTurn())
            {
                // My turn - request new dice roll from server
                this.networkManager.RequestDiceRoll(this.diceValues.Length);
                // Wait for response from server
                yield return new WaitWhile(() => this.networkManager.WaitingForDiceRoll());
                // Get the response
                diceValues = this.networkManager.LatestDiceRoll();
            }
        }
        else
        {
            for (int i = 0; i < diceValues.Length; i++)
            {
                diceValues[i] = generateRandomDieValue();
            }
        }
        // With sound on, the roll lasts as long as the die sounds. Otherwise it lasts
        // animationDuration, scaled by the state manager.
        if (PrefsController.PlaySoundEffects())
        {
            yield return new WaitWhile(() => this.DiceSoundsPlaying());
        }
        else
        {
            yield return new WaitForSeconds(stateManager.RelativeDuration(this.animationDuration));
        }
        this.ProcessRolledDice();
    }

    public IEnumerator PlayDiceRollSFX()
    {
        if (PrefsController.PlaySoundEffects())
        {
            for (int i = 0; i < this.diceSound.Length; i++)
            {
                this.diceSound[i].Play();
            }
            yield return new WaitWhile(() => this.DiceSoundsPlaying());
        }
        else
        {
            yield return new WaitForSeconds(stateManager.RelativeDuration(this.animationDuration));
        }
    }

    public void SetDiceValues(int[] dice) 
    { 
        this.diceValues = dice;
    }

    public int[] GetDiceValues()
    {
        return this.diceValues;
    }

    public int GetDiceTotal()
    {
        int total = 0;
        foreach (int d in this.diceValues)
        {
            total += d;
        }
        return total;
    }

    public void ProcessRolledDice()
    {
        animating = false;

        for (int i = 0; i < diceValues.Length; i++)
        {
            this.transform.GetChild(i).GetComponent<Image>().sprite = getDieSprite(diceValues[i]);
        }

        // For example, dice 1, 0, 1, 1 report 3, unless a desired value is pending.
        if (this.desiredValue >= 0)
        {
            this.stateManager.SetDiceValue(this.desiredValue);
            this.desiredValue = -1;
        }
        else
        {
            this.stateManager.SetDiceValue(this.GetDiceTotal());
        }

        stateManager.RollPhaseComplete();
    }

    public void RollDice()
    {
        if (this.stateManager.IsWaitingForRoll())
        {
            this.stateManager.RollPhaseStarted();
            this.DisableCaller();
            StartCoroutine(this.RollWithAnimation());
        }
    }

    public void EnableCaller()
    {
        this.caller.interactable = true;
    }

    public void DisableCaller()
    {
        this.caller.interactable = false;
    }
}
