/*
 * Exposes inspector-editable settings for one AI player: its player id, a flag for showing weight
 * values, and numeric weights for dice rolls and for a stone's starting and target tiles.
 */
using UnityEngine;

public class AIPlayer_Config : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField]
    private int playerId;

    [SerializeField]
    public bool showWeightValues;

    /// <summary>
    /// Gives read-only access to the serialized private id.
    /// </summary>
    public int GetPlayerId() => playerId;

    [Header("General Weights")]
    [SerializeField]
    public float[] DiceRollWeights = new[] { 0.3f, 0.5f, 0.3f, 0.1f };

    [Header("Tile Weights: Starting Position")]
    [SerializeField]
    public float OnCenterRosette = -0.25f;

    [SerializeField]
    public float OnSafeRosette = 0.25f;

    [SerializeField]
    public float WantsToEnterBoard = 0.1f;

    [SerializeField]
    public float currentDangerFactor = 1.0f;

    [Header("Tile Weights: Target Position")]
    [SerializeField]
    public float IsRosette = 0.25f;

    [SerializeField]
    public float IsScoreTile = 0.5f;

    [SerializeField]
    public float MoveFromMiddleToSafe = 0.25f;

    [SerializeField]
    public float OccupiedByEnemy = 0.5f;

    [SerializeField]
    public float targetDangerFactor = 1.0f;
}
