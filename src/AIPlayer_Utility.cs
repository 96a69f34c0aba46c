/*
 * Picks which of the AI player's movable stones to play by scoring each one and taking the highest
 * score. The constructor binds the AIPlayer_Config in the scene whose player id matches this
 * player, and that config supplies every weight used later. On each turn, GetBestMove first
 * rebuilds a danger value for every board tile from the reach of enemy stones, then scores each
 * stone. A stone's score adds weights for where it stands and where it would land, plus the danger
 * at both tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility-based opponent: each movable stone gets a weighted score from its AIPlayer_Config and
/// the highest score is played.
/// </summary>
public class AIPlayer_Utility : AIPlayer_Basic
{
    /// <summary>
    /// Maps each non-temporary tile to the sum of dice-roll weights of the enemy stones that could
    /// reach it. Rebuilt from zero on every GetBestMove, so it only reflects the current board.
    /// </summary>
    private Dictionary<Tile, float> tileDangerValue;
    private AIPlayer_Config config;

    /// <summary>
    /// Takes the first config found whose player id matches. If none matches, config stays null and
    /// only an error line is logged.
    /// </summary>
    public AIPlayer_Utility(int playerId) : base(playerId)
    {
        AIPlayer_Config[] configObjects = UnityEngine.Object.FindObjectsByType<AIPlayer_Config>(FindObjectsSortMode.None);
        foreach (AIPlayer_Config c in configObjects)
        {
            if ((this.myPlayerId == c.GetPlayerId()))
            {
                Debug.Log(string.Format("AI for Player {0} using configuration \"{1}\"", this.myPlayerId+1, c.transform.name));
                this.config = c;
                break;
            }
        }
        if (this.config == null)
        {
            Debug.Log("****** ERROR: NO AI CONFIG OBJECT FOUND ******");
        }
        
    }

    /// <summary>
    /// Scores are compared with a strict greater-than, so on an exact tie the earlier stone is
    /// kept. With no movable stones the result is null. The danger map must be rebuilt before
    /// GetWeight runs, because GetWeight reads it.
    /// </summary>
    override protected PlayerStone GetBestMove()
    {
        PlayerStone bestStone = null;
        float bestMove = Mathf.NegativeInfinity;
        this.GetTileDangerValues();
        foreach (PlayerStone stone in this.GetMoveableStones())
        {
            float w = this.GetWeight(stone);
            if (w>bestMove)
            {
                bestStone = stone;
                bestMove = w;
            }
        }
        return bestStone;
    }

    /// <summary>
    /// Scans every tile and stone in the scene on each call. Stones of this player and stones
    /// reporting IsSafe add no danger.
    /// </summary>
    virtual protected void GetTileDangerValues()
    {
        this.tileDangerValue = new Dictionary<Tile, float>();
        Tile[] tiles = UnityEngine.Object.FindObjectsByType<Tile>(FindObjectsSortMode.None);
        PlayerStone[] stones = UnityEngine.Object.FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);
        foreach (Tile t in tiles)
        {
            if (t.IsTemporary()) continue;
            this.tileDangerValue[t] = 0.0f;
        }


        foreach (PlayerStone s in stones)
        {
            if (s.GetPlayerId() == this.myPlayerId) continue;
            if (s.IsSafe()) continue;
            // counter is the stone's position along its returned path, counting only non-temporary
            // tiles. It picks the roll weight for that distance: a middle tile at position 2 gets
            // DiceRollWeights[2] added. Rosettes, end tiles and non-middle tiles still advance
            // counter but receive nothing.
            int counter = 0;
            foreach (Tile t in s.CreateTilePath(4, s.GetCurrentTile(), true))
            {
                if (t.IsTemporary()) continue;

                if (!t.IsRosette() && t.IsMiddleTile() && !t.IsEndTile())
                {
                    this.tileDangerValue[t] += this.config.DiceRollWeights[counter];
                }
                counter += 1;

            }
        }
        // Values below 0.01 are shown as 0, so tiny sums don't clutter the board.
        if (this.config.showWeightValues)
        {
            foreach (Tile t in tiles)
            {
                if (this.tileDangerValue.ContainsKey(t) && this.tileDangerValue[t] >= 0.01f)
                {
                    t.ShowDangerValue(this.tileDangerValue[t]);
                }
                else
                {
                    t.ShowDangerValue(0.0f);
                }
            }
        }
    }

    virtual protected float GetWeight(PlayerStone stone)
    {
        Tile fromTile = stone.GetCurrentTile();
        Tile toTile = stone.GetTargetTile();
        float w = 0.0f;
        //add a lttle bit of randomness, so that bot behavious is not fully deterministic
        w += UnityEngine.Random.Range(-0.05f, 0.05f);

        //bot feels save on rosette on enemy side
        if (fromTile && !fromTile.IsSideline() && fromTile.IsRosette())
        {
            w += this.config.OnCenterRosette;
        }

        //bot like to leave safe spot to get out of enemy reach
        if (fromTile && fromTile.IsSideline() && fromTile.IsRosette())
        {
            w += this.config.OnSafeRosette;
        }

        //bot likes entering the board
        if (!fromTile)
        {
            w += this.config.WantsToEnterBoard;
        }

        //bot like moves that lead to another rosette
        if (toTile.IsRosette())
        {
            w += this.config.IsRosette;
        }

        //bridbot likes move that lead to hitting enemy
        if (toTile.OccupiedByEnemyOf(stone))
        {
            w += this.config.OccupiedByEnemy;
        }

        if (toTile.IsEndTile())
        {
            w += this.config.IsScoreTile;
        }

        // The terms above are independent. A stone entering the board onto a rosette gets both
        // WantsToEnterBoard and IsRosette.
        if (fromTile && fromTile.IsMiddleTile() && toTile.IsSideline())
        {
            w += this.config.MoveFromMiddleToSafe;
        }

        // Danger where the stone stands raises its score, since moving it escapes that danger.
        // Danger at the landing tile lowers it. With currentDangerFactor 1, fDanger 0.5,
        // targetDangerFactor 2 and tDanger 0.25, the change is 0.5 − 0.5 = 0. A stone not yet on
        // the board has no fromTile and counts 0.
        float fDanger = 0.0f;
        if (fromTile && this.tileDangerValue.ContainsKey(fromTile))
        {
            fDanger = this.tileDangerValue[fromTile];
        }
        float tDanger= 0.0f;
        if ( this.tileDangerValue.ContainsKey(toTile))
        {
            tDanger= this.tileDangerValue[toTile];
        }

        w += this.config.currentDangerFactor * fDanger - this.config.targetDangerFactor * tDanger;
        if (this.config.showWeightValues)
        {
            stone.ShowWeight(w);
        }
        return w;
    }

}
