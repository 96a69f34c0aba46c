/*
 * Moves this object's transform between three preset poses, each stored per player as a pair
 * indexed by player 0 or 1. SetView is reached from the dropdown, from a stored setting or from a
 * player switch. It records the target, resets the blend, and saves the choice to PrefsController
 * and currentViews. Update then blends toward that target every frame. WarpToView instead jumps
 * straight to the current player's pose. SwitchToViewForPlayer also swaps the two player panels'
 * layout slots and restores the view last chosen for that player.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewSwitcher : MonoBehaviour
{
    /// <summary>
    /// Member order is the index: dropdown values and stored view indices are cast straight to it,
    /// so 0 is 2D, 1 is 3D, 2 is ortho and 3 is idle.
    /// </summary>
    private enum ViewAction
    {
        SWITCH_2D,
        SWITCH_3D,
        SWITCH_ORTHO,
        IDLE
    }

    [SerializeField] private Dropdown viewSelector;
    [SerializeField] private PlayerDisplay p1, p2;

    private StateManager stateManager;
    /// <summary>
    /// Index 0 holds player 0's pose and index 1 player 1's. Player 1's poses mirror z or turn 180
    /// degrees, for example ortho yaw 45.711 versus 134.289.
    /// </summary>
    private Vector3[] position2D = {new Vector3(0, 23.64f, 0), new Vector3(0, 23.64f, 0)};
    private Quaternion[] rotation2D = {Quaternion.Euler(new Vector3(90f, 0, -0)), Quaternion.Euler(new Vector3(90f,0,180))};
    private Vector3[] position3D = {new Vector3(0, 13.6f, -17.7f), new Vector3(0, 13.6f, 17.7f)};
    private Quaternion[] rotation3D = {Quaternion.Euler(new Vector3(38.82f, 0, 0)), Quaternion.Euler(new Vector3(141.18f, 0, 180))};
    private Vector3[] positionOrtho = {new Vector3(-17f, 9.77f, -16.61f), new Vector3(-17f, 9.77f, 16.61f)};
    private Quaternion[] rotationOrtho = {Quaternion.Euler(new Vector3(24.579f, 45.711f, 0)), Quaternion.Euler(new Vector3(24.579f, 134.289f, 0))};
    private Transform startTransform;
    /// <summary>
    /// The blend factor grows 0.1 per second, and Lerp and Slerp clamp it, so the target is fully
    /// reached after about 10 seconds.
    /// </summary>
    private float movementRate = 0.1f;
    private float elapsed;
    /// <summary>
    /// myPlayerId is the id read from StateManager. actionPlayerID selects whose pose is targeted.
    /// </summary>
    private int myPlayerId, actionPlayerID;
    private ViewAction action = ViewAction.IDLE;
    /// <summary>
    /// Last view set for each player, indexed 0 or 1.
    /// </summary>
    private ViewAction[] currentViews = new ViewAction[2];
    private Vector2[] anchorMins, anchorMaxs, pivots;

    public event Action<int> onViewChanged;

    void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();
    }

    void Update()
    {
        if (action != ViewAction.IDLE)
        {
            // Blending runs only while myPlayerId is 0 or 1. Any other id read from StateManager
            // stops it.
            if (myPlayerId == 0 || myPlayerId == 1)
            {
                switch (action)
                {
                    case ViewAction.SWITCH_2D:
                        // startTransform is this object's own Transform, so each frame blends from
                        // the current pose and not a fixed start. The motion therefore slows as it
                        // nears the target.
                        transform.position = Vector3.Lerp(startTransform.position, position2D[actionPlayerID], elapsed);
                        transform.rotation = Quaternion.Slerp(startTransform.rotation, rotation2D[actionPlayerID], elapsed);
                        elapsed += movementRate * Time.deltaTime;
                        break;
                    case ViewAction.SWITCH_3D:
                        transform.position = Vector3.Lerp(startTransform.position, position3D[actionPlayerID], elapsed);
                        transform.rotation = Quaternion.Slerp(startTransform.rotation, rotation3D[actionPlayerID], elapsed);
                        elapsed += movementRate * Time.deltaTime;
                        break;
                    case ViewAction.SWITCH_ORTHO:
                        transform.position = Vector3.Lerp(startTransform.position, positionOrtho[actionPlayerID], elapsed);
                        transform.rotation = Quaternion.Slerp(startTransform.rotation, rotationOrtho[actionPlayerID], elapsed);
                        elapsed += movementRate * Time.deltaTime;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// A negative forPlayerId means the local player. SwitchToViewForPlayer passes an explicit id
    /// so it can target that player without changing myPlayerId.
    /// </summary>
    private void SetView(ViewAction toAction, int forPlayerId = -999)
    {
        // Looks StateManager up again when Start has not run yet, as when InitializeToView is
        // called first.
        if (!stateManager) { stateManager = FindFirstObjectByType<StateManager>(); }
        if(forPlayerId < 0)
        {
            myPlayerId = stateManager.GetMyPlayerID();
            forPlayerId = myPlayerId;
            actionPlayerID = myPlayerId;
        }
        else
        {
            actionPlayerID = forPlayerId;
        }
        startTransform = transform;
        elapsed = 0f;
        action = toAction;
        // forPlayerId must be 0 or 1 here to index currentViews.
        currentViews[forPlayerId] = action;
        if(action != ViewAction.IDLE)
        {
            onViewChanged?.Invoke(forPlayerId);
        }
        // The chosen view is stored on every call, including player switches and IDLE.
        PrefsController.SetView((int) action);
    }

    public void SelectView(Dropdown input)
    {
        SetView((ViewAction) input.value);
    }

    public void InitializeToView(int viewIndex)
    {
        // Accepts 0 to 3, since the enum has four names including IDLE.
        if(viewIndex >= 0 && viewIndex < Enum.GetNames(typeof(ViewAction)).Length)
        {
            viewSelector.value = viewIndex;
            SetView((ViewAction)viewIndex);
        }
    }

    public void WarpToView(int viewIndex)
    {
        if(viewIndex >= 0 && viewIndex < Enum.GetNames(typeof(ViewAction)).Length)
        {
            if (!stateManager) { stateManager = FindFirstObjectByType<StateManager>(); }
            // Uses the current player's id, not the local one that SetView reads.
            myPlayerId = stateManager.GetCurrentPlayerId();
            startTransform = transform;
            viewSelector.value = viewIndex;
            // action stays set after the jump, so Update keeps blending toward the pose already
            // reached.
            action = (ViewAction)viewIndex;
            actionPlayerID = myPlayerId;
            switch (action)
            {
                case ViewAction.SWITCH_2D:
                    transform.position = position2D[myPlayerId];
                    transform.rotation = rotation2D[myPlayerId];
                    return;
                case ViewAction.SWITCH_3D:
                    transform.position = position3D[myPlayerId];
                    transform.rotation = rotation3D[myPlayerId];
                    return;
                case ViewAction.SWITCH_ORTHO:
                    transform.position = positionOrtho[myPlayerId];
                    transform.rotation = rotationOrtho[myPlayerId];
                    return;
            }
        }
    }

    public void SwitchToViewForPlayer(int playerID)
    {
        // playerID must be 0 or 1. An entry never set holds SWITCH_2D, the enum's default value.
        ViewAction v = currentViews[playerID];
        RectTransform r1 = p1.GetComponent<RectTransform>();
        RectTransform r2 = p2.GetComponent<RectTransform>();
        // Slots are copied from the panels' first layout, once, so for player 1 the panels swap
        // slots and for player 0 they keep them, however often this runs.
        anchorMins ??= new[] { r1.anchorMin, r2.anchorMin };
        anchorMaxs ??= new[] { r1.anchorMax, r2.anchorMax };
        pivots ??= new[] { r1.pivot, r2.pivot };
        // i is p1's slot and j is p2's. Player 0 gives p1 slot 0 and p2 slot 1, and any other id
        // swaps them.
        int i = playerID == 0 ? 0 : 1;
        int j = playerID == 0 ? 1 : 0;
        p1.UpdatePositionOnCanvas(anchorMins[i], anchorMaxs[i], pivots[i]);
        p2.UpdatePositionOnCanvas(anchorMins[j], anchorMaxs[j], pivots[j]);
        // Blends to this player's pose and records the view under playerID.
        SetView(v, playerID);
    }
}
