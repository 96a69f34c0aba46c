/*
 * Asset holding a games-played count and lobby username across scenes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GlobalValues", menuName = "ScriptableObjects/GlobalValues")]
public class GlobalValues : ScriptableObject
{
    public int gamesPlayed = 0;
    public string lobbyUsername = "";
}
