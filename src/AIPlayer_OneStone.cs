/*
 * Moves the first stone in the moveable list rather than a random one.
 */
using UnityEngine;

public class AIPlayer_OneStone : AIPlayer_Basic
{
	public AIPlayer_OneStone(int playerId) : base(playerId) { }

	protected override PlayerStone GetBestMove()
	{
		if (GetMoveableStones().Length == 0) return null;
		return GetMoveableStones()[0];
	}
}
