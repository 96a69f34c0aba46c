using UnityEngine;
using System.Collections.Generic;
using EPOOutline;
using System.Linq;
using System;
using UnityEngine.UI;

/// <summary>
/// A stone of one player that walks a tile path from the dice roll. Update advances it one tile
/// target at a time, and only while the state manager counts it as an active stone.
/// </summary>
public class PlayerStone : MonoBehaviour
{
    [SerializeField] private Tile firstInStartPile, firstInEndPile, startingTile, stagingTile;
    [SerializeField] private int playerId;
    [SerializeField] private List<Tile> tilePath = new List<Tile>(), everyTileCrossed = new List<Tile>();
    [SerializeField] private Tile currentTile, nextTile;
    [SerializeField] private float tdist;
    [SerializeField] private int tileIndex;
    [SerializeField] private bool moveCompleted = true, moveStarted;
    [SerializeField] private Material referenceMaterial;

    [SerializeField] public bool wasBumped = false;
    // keeps track of a stone that is blocking it
    [SerializeField] private PlayerStone waitingForStone;

    // don't want to mess with y-coordinates
    private float myRandomX;
    private float myRandomZ;
    private float moveDuration = 0.1f;
    private float minDistance = 0.02f;
    /// <summary>
    /// Index 0 is the model child and index 1 is the number child. RaiseStone and LowerStone move
    /// each child toward the matching entry by that index.
    /// </summary>
    private Vector3[] defaultLocalPos = { new Vector3(0f,0.1f,0f), 
                                          new Vector3(0f,0.21f,0f) };     // the first is for the main model, 
                                                                        // the second is for the player number (2D)

    private Vector3[] inMotionLocalPos = { new Vector3(0f,0.4f,0f), 
                                           new Vector3(0f,0.51f,0f) };  // the first is for the main model, 
                                                                        // the second is for the player number (2D)
    private Vector3 velocity  = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;
    private StateManager stateManager;

    private Text weight;
    private Text stoneNumber;
    private StoneSound sfxPlayer;

    private void Start() 
    {

        // This copies the reference material's properties onto the renderer's own material
        // instance, so every stone shares its look without sharing one material asset.
        transform.GetChild(0).GetComponent<Renderer>().material.CopyPropertiesFromMaterial(referenceMaterial);
        stateManager = FindFirstObjectByType<StateManager>();
        outliner = transform.GetChild(0).GetComponent<Outlinable>();
        sfxPlayer = GetComponent<StoneSound>();

        weight = transform.GetChild(1).transform.GetChild(0).GetComponent<Text>();

        stoneNumber = transform.GetChild(1).transform.GetChild(1).GetComponent<Text>();

        // A random spin about the y axis, somewhere in -180 to 180 degrees, so that stones
        // standing side by side do not look identical.
        var startingOrientation = UnityEngine.Random.Range(-180f, 180f);
        transform.GetChild(0).transform.localRotation = Quaternion.Euler(0f, startingOrientation, 0f);

        ResetStoneStatus();
        Unhighlight();
    }

    ViewSwitcher viewSwitcher;
    void OnEnable(){
        // Camera.main is read when the stone is enabled, so a camera without a ViewSwitcher means
        // the number never turns with the view.
        viewSwitcher = Camera.main.GetComponent<ViewSwitcher>();
        if(viewSwitcher){viewSwitcher.onViewChanged += updateStoneNumberOrientation;}
    }
    void OnDisable(){
        // Unsubscribes from the same cached switcher, so a disabled stone never gets view-change
        // callbacks.
        if(viewSwitcher){viewSwitcher.onViewChanged -= updateStoneNumberOrientation;}
    }

    private void Update() 
    {
        ShowStoneNumber();
        if (tilePath == null) {return;}  
        
        // when the state is frozen, meaning when a stone is in an active state (like when it has been bumped)
        // tileSet is the only thing that is still setup, all others are null
        // The other stones != active stone, so until it's done with its antics, the rest should stay
        // frozen 
        if (!stateManager.IsAnActiveStone(this)) {return;}
       
        
        if (moveCompleted) 
        {
            // The path is emptied once a move is done, so LastTileInPath is false for a stone at
            // rest.
            tilePath.Clear();

            // A stone that is moving does not remove as though it's button was clicked,
            // but only when the move finished.
            // When using the UI: slows things down too much
            if (stateManager.IsWaitingForMoveToFinish() || wasBumped) 
            {
                if (wasBumped)
                {
                    // The flag is cleared before the reset, because ResetStoneStatus reads IsSafe
                    // and currentTile, not wasBumped.
                    wasBumped = false; 
                    stateManager.UnRegisterAsActive(this);
                    ResetStoneStatus();
                    return;

                } else {

                    if (currentTile && currentTile.IsEndTile()) 
                    {
                        DeclareMyselfSafe();
                    }

                    if (IsMyTurn() && stateManager.IsWaitingForMoveToFinish()) 
                    {
                        // The move phase ends only after any stone bumped by this one has finished
                        // its own return trip.
                        if (waitingForStone == null || waitingForStone.IsDoneMoving()) 
                        {
                            if (waitingForStone) { waitingForStone = null; }

                            stateManager.MovePhaseComplete(this);
                        }
                    }

                }
            }
        } 
        // need to be completeing the move
        else
        {
            // Your move does not end at the nextTile! Your move ends at the specified tile!
            if (nextTile) 
            {
                Tile.SoundType soundType;
                // just do the work, no sound
                if (!moveStarted) 
                {
                    // default is sliding    
                    soundType = Tile.SoundType.SILENT;
                    // The first match in this chain decides the sound, so the checks must stay in
                    // this order. A jump over an occupied tile is tested before the slide, for
                    // example.
                    if (nextTile == startingTile && !nextTile.Occupied()) {                            // starting tile
                        soundType = Tile.SoundType.TAP;
                    }
                    else if (tilePath.Count > 1 && nextTile.Occupied() && !LastTileInPath(nextTile)) { // jumping
                        soundType = Tile.SoundType.JUMP;
                    }
                    else if (Vector3.Distance(transform.GetChild(0).transform.localPosition, defaultLocalPos[0]) > 0.05f) {     // taking off
                        soundType = Tile.SoundType.TAP;
                    }
                    else if (!nextTile.IsTemporary() && !nextTile.IsEndTile() && !wasBumped) {             // sliding
                        soundType = Tile.SoundType.SLIDE;
                    }
                    else if (nextTile.IsStartTile() || nextTile.IsEndTile()) {                         // safety
                        soundType = Tile.SoundType.TAP;
                    }
                    nextTile.TransitionIn(this, soundType);
                    moveStarted = true;
                } 

                // The random offset is only changed after arrival, so each call during one step
                // gives the same target.
                tdist = Vector3.Distance(transform.position, RandomizedTargetTransformPosition(nextTile));
                // The 0.02 threshold decides arrival. SmoothDamp only gets close to the target and
                // never lands exactly on it.
                if (Vector3.Distance(transform.position, RandomizedTargetTransformPosition(nextTile)) > minDistance) 
                {  
                    
                    if (stateManager.IsHighSpeed()) // don't animate the move at high speed
                    {
                        // move and teleport
                        transform.position = RandomizedTargetTransformPosition(nextTile);
                    } else {
                        // "animate" the move to the next tile
                        transform.position = Vector3.SmoothDamp(transform.position, 
                                                                RandomizedTargetTransformPosition(nextTile), 
                                                                ref velocity, 
                                                                stateManager.RelativeDuration(moveDuration));
                    }
                    AdjustHeightIfNeeded(); // especially when we skipped the animation, need to lower the stone
                } 
                // otherwise, we have reached the next tile and all bets are off!
                else 
                {                
                    moveStarted = false;

                    // A new offset is drawn for the next tile, so stones sharing a tile do not sit
                    // exactly on top of each other.
                    UpdateRandomOffsetsForNextTarget();

                    if (currentTile) {
                        currentTile.TransitionOut(this);
                    } else {
                        // A stone with no current tile starts out from the staging tile, so that
                        // tile is left instead.
                        stagingTile.TransitionOut(this);
                    }

                    currentTile = nextTile;

                    // Once tileIndex passes the end of the path, nextTile becomes null, and the
                    // next frame marks the move completed.
                    if (++tileIndex < tilePath.Count)   {                   // keep stepping
                        nextTile = tilePath[tileIndex];  
                    } else {
                                                                            // move completed! Ugh!
                        nextTile = null;
                    }
                }

            }
            else    
            {
                moveCompleted = true;
            }      
        }
    }

    public void OnMouseUp() 
    {
        // The click counts only on this client's turn and only for its own stones.
        if (stateManager.MyTurn() && (stateManager.GetMyPlayerID() == playerId)) 
        {
            // hide the stone numbers
            stateManager.ShowStoneNumbers = false;
            InvokeHandleMove();
        }
    }

    public void InvokeHandleMove() 
    {
        if (stateManager.MyTurn()) 
        {
            // in the context of an online game, when a move is clicked, we need to SendPotentialMove instead of immediately send the move
            // when we do 'True Multiplayer', we can have this client immediately make the move, but until then, we need to wait for server confirmation
            if (stateManager.PlayOnline()) {
                // When playing online, the move is proposed to the server. It is not applied
                // locally here.
                stateManager.SendPotentialMoveToServer(this);
            } else { // Unless we're offline, then we can just Handle locally as usual
                HandleMove();
            }
        }
    }

    private void OnTriggerEnter(Collider other) 
    {      
        PlayerStone otherPlayerStone = other.gameObject.GetComponent<PlayerStone>();

        // check that the stone is of the opposite color, belongs to the current player,
        // and the last tile in its path is the same as our current tile
        if (otherPlayerStone && 
            (otherPlayerStone.GetPlayerId() != GetPlayerId()) && 
            (otherPlayerStone.GetPlayerId() == stateManager.GetCurrentPlayerId()) &&
            otherPlayerStone.LastTileInPath(currentTile)) 
        {
            otherPlayerStone.WaitFor(this);
            Bump();
        }
    }

    private void AdjustHeightIfNeeded() 
    {
        // raise it if it's going to jump, or lower it if it's sliding
        // To perform the elevation change alter the local transform for the first child of the stone prefab
        // the first child node contains the 3D model and just adjusting local position is enough to give the kind of look you're after
        if (tilePath.Count > 1) 
        {
          // The stone is raised only to pass over an occupied tile in the middle of the path. A
          // tile that ends the path is slid onto.
          if (nextTile.Occupied() && !LastTileInPath(nextTile)) { RaiseStone(); }
          else { LowerStone(); }
        } else {
            LowerStone();
        }
    }

    private void RaiseStone() 
    {             
        // Both children share velocity2, so the model and the number damp together through one
        // velocity state.
        foreach (int i in Enumerable.Range(0,2)) { // [ model, player number ]
            transform.GetChild(i).transform.localPosition = Vector3.SmoothDamp(transform.GetChild(i).transform.localPosition, 
                                                                                inMotionLocalPos[i], 
                                                                                ref velocity2, 
                                                                                stateManager.RelativeDuration(moveDuration));
        }

    }

    private void LowerStone() 
    {              
        foreach (int i in Enumerable.Range(0,2)) { // [ model, player number ]
            transform.GetChild(i).transform.localPosition = Vector3.SmoothDamp(transform.GetChild(i).transform.localPosition, 
                                                                                defaultLocalPos[i],
                                                                                ref velocity2, 
                                                                                stateManager.RelativeDuration(moveDuration));
        }

    }

    private bool IsMyTurn()  { return playerId == stateManager.GetCurrentPlayerId(); }

    private bool AllowedToMove()  
    { 
        return !wasBumped && !IsSafe() && stateManager.IsWaitingForMove();
    }

    private Tile NextStartTile() 
    {
        var nextTile = firstInStartPile;        
        // Skips the start-pile slots held by this player's own stones. It returns null when the
        // pile is full.
        while (nextTile && nextTile.OccupiedByFriend(this)) 
        {
            nextTile = nextTile.GetNextTile();
        }
        return nextTile; 
    }  

    private Tile NextEndTile() 
    {
        var nextTile = firstInEndPile;        
        while (nextTile && nextTile.OccupiedByFriend(this))
        {
            nextTile = nextTile.GetNextTile();
        }
        return nextTile; 
    }

    /// <summary>
    /// Counts the real steps only. Temporary copies added for animation are not counted.
    /// </summary>
    private int ActualTileCount(List<Tile> path) 
    {
        int count = 0;
        foreach (var tile in path) {
            if (!(tile.IsTemporary()))
            {
                count++;
            }
        }
        return count;
    }

    private void UpdateRandomOffsetsForNextTarget() 
    {
        // Each axis gets an offset in -0.05 to 0.05.
        myRandomX = UnityEngine.Random.Range(-0.05f, 0.05f);
        myRandomZ = UnityEngine.Random.Range(-0.05f, 0.05f);
    }

    private Vector3 RandomizedTargetTransformPosition(Tile target) 
    {
        // don't randomize start and end tiles
        if (target.IsStartTile() || target.IsEndTile()) { return target.transform.position; }

        return target.transform.position + new Vector3(myRandomX, 0.0f, myRandomZ);
    }


    public bool LastTileInPath(Tile tile) { return tilePath.Count > 0 && tile == tilePath[tilePath.Count - 1]; }

    public int GetPlayerId() { return playerId; }

    public bool IsSafe() { return currentTile && currentTile.IsEndTile(); }

    public bool IsDoneMoving() { return moveCompleted; }

    /// <summary>
    /// With readOnly false, temporary tile copies are added for animation. A path that runs off the
    /// board ends on an end tile and stops there, even if some moves are left over.
    /// </summary>
    public List<Tile> CreateTilePath(int moves, Tile startingPosition, bool readOnly) 
    {
        var path = new List<Tile>();
        var tilePosition = startingPosition;
        bool changedDirection = false;

        // if we ever end up computing a path from a starting position of NULL, we've done something wrong previously!
        for (var i = 0; i < moves; ++i) {   
            if (changedDirection) { break; }      

            // going from the start area -> board
            if (i == 0 && tilePosition == null) { tilePosition = startingTile; } 
            // otherwise just keep going forward
            else if (tilePosition != null ) { tilePosition = tilePosition.GetNextTile(); }
            
            // if we would fall off the board, go into the end area
            if (tilePosition == null) {
                changedDirection = true;
                // The temporary copy comes before the real end tile, so the stone shows an extra
                // hop into the end area.
                if (!readOnly) { path.Add(NextEndTile().InstantiateTemporaryCopy()); }
                tilePosition = NextEndTile(); // a temp move, placed in the highest end tile that would allow a legal move to it   
            }
            path.Add(tilePosition);
        }

        // A stone entering from off the board first moves to a temporary copy of the staging tile.
        if (!readOnly && path.Count > 0 && startingPosition == null) { path.Insert(0, stagingTile.InstantiateTemporaryCopy()); }
        return path;
    }

    public bool HasLegalMove() 
    {
        if (!AllowedToMove())  { return false; } 
        // Without the zero check, a roll of 0 would give an empty path, and reading path[Count -
        // 1] would throw.
        if (stateManager.GetDiceValue() == 0) { return false; } 

        var path = CreateTilePath(stateManager.GetDiceValue(), currentTile, true);
        var finalTile = path[path.Count - 1];

        // Bearing off needs an exact roll. For example, a roll of 3 that reaches the end in 2 real
        // steps is rejected.
        if (finalTile.IsEndTile() && ActualTileCount(path) != stateManager.GetDiceValue()) { return false; }
        if (finalTile.OccupiedByFriend(this)) { return false; }
        // An opponent standing on a rosette cannot be bumped.
        if (finalTile.OccupiedByEnemyOf(this) && finalTile.IsRosette()) { return false; }
        
        return true;
    }

    // This gets called when the user clicks a stone in the UI, or when a move is made for a computer player 
    // Starts the movement-to-tile process
    public void HandleMove() 
    {
        // A bumped stone goes home only if a start slot is free. If none is free, it falls through
        // to the normal legal-move check.
        if (wasBumped && NextStartTile() != null) 
        {
            HandleWasBumped();
        } else if (HasLegalMove()) {
            HandleLegalMove();
        } 

        // this serves as a sync point for BOTH ends of the online play process.
        // used to sync: dice roll, board view type, stone weights, and move    
        stateManager.SyncCurrentBoardState();

        // when we're High Speed, we don't need to animate the move, just teleport the stone to the tile
        if (stateManager.IsHighSpeed() && tilePath.Count > 0) { 
            HandleTeleport();
        }
    }


    private void HandleWasBumped() 
    {
        // path from start tile -> next unoccupied tile
        tilePath = new List<Tile>();
        if (!stateManager.IsHighSpeed()) {
            // At high speed the temporary hop is skipped, and the stone goes straight to the free
            // start slot.
            tilePath.Add(NextStartTile().InstantiateTemporaryCopy());
        }
        tilePath.Add(NextStartTile());
        tileIndex = 0;

        nextTile = tilePath[tileIndex];
        moveCompleted = false;

        var target = tilePath[tilePath.Count - 1];
        // The destination is reserved at once, before the animation reaches it.
        target.Occupy(this);
    }

    /// <summary>
    /// For normal user-input driven move events.
    /// </summary>
    private void HandleLegalMove() 
    {
        // take the dice roll, figure out what tilePath with how many 
        // tiles that equals
        tilePath = CreateTilePath(stateManager.GetDiceValue(), currentTile, false);

        tileIndex = 0;

        nextTile = tilePath[tileIndex];
        moveCompleted = false;

        // The old tile is vacated and the new one reserved when the click happens, not when the
        // animation ends.
        stateManager.ClickPhaseComplete(this);

        if (currentTile) {
            currentTile.Vacate();
        } else {
            stagingTile.Vacate();
        }

        var target = tilePath[tilePath.Count - 1];
        target.Occupy(this);
    }

    // If a move has a predetermined finishing tile, i.e. a move has been previewed (self
    // and not the other player in the context of an online game or multi-pc-local game)
    // then there is no need to animate the path for the predetermined move. The dice values
    // don't matter here since that stone has been 'previewed' and been assigned a predetermined
    // move.
    private void HandleTeleport()
    {
        // take the last tile from the path, that's the predetermined tile
        var predeterminedTile = tilePath[tilePath.Count - 1];   
        // Only the final tile is kept, so Update jumps straight to it. For example, a path of
        // [temp, a, b, c] becomes [c].
        tilePath.Clear();                                       // remove everything from the path

        // repopulate the path with only the final tile
        tilePath.Add(predeterminedTile);                        

        nextTile = tilePath[0];                                 // nextTile becomes the only tile in the 'path'
    }


    public void DeclareMyselfSafe() { stateManager.RegisterSafe(this); } 
    public void Bump() { 
        if (wasBumped == false) 
        {
            sfxPlayer.Bump(0f);
            wasBumped = true;
            stateManager.RegisterAsActive(this);
            // execute move as soon as possible
            HandleMove(); 
        }
    }

    public void WaitFor(PlayerStone other) { this.waitingForStone = other; }

    public void ResetStoneStatus() 
    {
        if (currentTile) {
            // The tile the stone left becomes its staging tile for the next re-entry. A stone on
            // an end tile gets null here.
            stagingTile = IsSafe() ? null : currentTile;            // prevent sending end tiles to staging
        }
        currentTile = null;
        nextTile = null;
        tileIndex = 0;
    }

    // prefab name 'stone[n]', [n] is the stone number
    public int GetStoneNumber() 
    { 
        var name = gameObject.transform.name;
        // Reads only the last character of the name. A name such as "stone12" would give 2, and a
        // name not ending in a digit makes Convert throw.
        return Convert.ToInt32((name[name.Length - 1]).ToString()); 
    }
    public Tile GetCurrentTile() { return currentTile; }

    public Tile GetTargetTile() {
        var path = CreateTilePath(stateManager.GetDiceValue(), currentTile, true);
        if (path.Count > 0) {
            return path[path.Count - 1];
        }
        return null;
    }

    public void ShowWeight(float w) 
    {
        if (weight) {weight.text = w.ToString("F2");}
    }

    public void ShowStoneNumber() 
    {
        if (stateManager.ShowStoneNumbers) {
            var name = gameObject.transform.name;
            stoneNumber.text = (name[name.Length - 1]).ToString();
        } else {
            stoneNumber.text = "";
        }
    }

    /// <summary>
    /// The number is turned 180 degrees for each player ID, so it reads upright from that player's
    /// side.
    /// </summary>
    public void updateStoneNumberOrientation(int playerID){ stoneNumber.transform.localRotation = Quaternion.Euler(0f, 0f, playerID * 180f); }

    #region Highlighting and outlining

    private Outlinable outliner;
    public void Highlight(bool moveable) 
    {
        if (IsMyTurn() && outliner) {
            if (moveable) {
                outliner.OutlineParameters.Enabled = true;
                outliner.OutlineParameters.Color = Color.green;
            }
            else if (!IsSafe())
            {
                outliner.OutlineParameters.Enabled = true;
                outliner.OutlineParameters.Color = Color.red;
            } else {
                Unhighlight();
            }
        }
    }

    public void Unhighlight() 
    {
        // Throws if called before Start has assigned outliner.
        outliner.OutlineParameters.Enabled = false;
    }

    #endregion
}
