/*
 * Drives a simple computer player: Play checks the state manager's phase and then rolls the dice,
 * idles, or moves a stone. The stone comes from GetBestMove, which subclasses override; the base
 * version picks a random legal stone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIPlayer_Basic
{
	protected StateManager stateManager;
	protected int myPlayerId;

	public AIPlayer_Basic(int playerId)
	{
		stateManager = UnityEngine.Object.FindFirstObjectByType<StateManager>();
		myPlayerId = playerId;
	}

	protected PlayerStone[] GetMoveableStones()
	{
		List<PlayerStone> moveableStones = new List<PlayerStone>();

		PlayerStone[] stones = UnityEngine.Object.FindObjectsByType<PlayerStone>(FindObjectsSortMode.None);
		foreach (PlayerStone stone in stones)
		{
			// Keeps stones owned by the state manager's current player that report a legal move.
			if (stone.GetPlayerId() == stateManager.GetCurrentPlayerId() && stone.HasLegalMove())
			{
				moveableStones.Add(stone);
			}
		}

		return moveableStones.ToArray();
	}

	public virtual void Play()
	{
		// Phases outside these four make the call do nothing.
		if (stateManager.IsWaitingForRoll())
		{
			Roll();
		}
		else if (stateManager.IsWaitingForRollToFinish())
		{
			Idle();
		}
		else if (stateManager.IsWaitingForMove())
		{
			Click();
		}
		else if (stateManager.IsWaitingForMoveToFinish())
		{
			Idle();
		}
	}

	protected virtual void Roll()
	{
		DiceRoller diceRoller = UnityEngine.Object.FindFirstObjectByType<DiceRoller>();
		diceRoller.RollDice();
	}

	protected virtual void Click()
	{
		PlayerStone bestMove = GetBestMove();
		// Unity's bool conversion is false for null, so no move is made when nothing can move.
		if (bestMove)
		{
			bestMove.HandleMove();
		}
	}

	protected virtual void Idle()
	{
		// Intentionally left blank
	}

	protected virtual PlayerStone GetBestMove()
	{
		PlayerStone[] allowedMoves = GetMoveableStones();
		if (allowedMoves == null || allowedMoves.Length == 0)
		{
			return null;
		}

		return allowedMoves[UnityEngine.Random.Range(0, allowedMoves.Length)];
	}
}
