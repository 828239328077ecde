/*
 * Turns touch gestures on gem views into moves on Match3State and animates the resulting swaps. A
 * lock follows the state's phase: input is unlocked in the waiting-for-move and slingshot phases
 * and locked otherwise. During a swap, a lock that arrives while the endgame is pending is
 * deferred. TouchBegan picks a focus gem, TouchMoved picks a direction once the drag passes a
 * threshold and calls ProcessMove, and ProcessMove asks the state to start the move and drives the
 * private MovePhase machine. Each gem animation reports back to OnSwapComplete, which counts the
 * finished animations before it commits, completes or reverses the swap. While the board is idle
 * in the static phase, hints replay on a timer.
 */
#region Using

using UnityEngine;

#endregion

namespace Quavinix.MatchThreeGame
{
	public class MoveSelector : DisposableObject
{
	#region Member data and properties

	public Match3View Parent { get; private set; }

	public Match3State State { get { return Parent.State; } }
	public BoardView Board { get { return Parent.Board; } }
	public GemLayerView GemLayer { get { return Parent.Board.GemLayerView; } }

	/// <summary>
	/// Starts as true and stays locked until a waiting or slingshot phase arrives.
	/// </summary>
	public bool IsLocked { get; private set; }
	public bool IsSwapInProgress { get; private set; }

	#endregion

	#region Construction and destruction

	public MoveSelector(Match3View parent)
	{
		Parent = parent;
		_movePhase = MovePhase.WaitingForTouch;

		IsLocked = true;

		State.Phase.ChangedEvent += OnPhaseChange;
		State.PendingPhase.ChangedEvent += OnPendingPhaseChange;

		SimpleTouchManager.TouchBegan += SimpleTouchManager_TouchBegan;
		SimpleTouchManager.TouchMoved += SimpleTouchManager_TouchMoved;
		SimpleTouchManager.TouchEnded += SimpleTouchManager_TouchEnded;
		SimpleTouchManager.TouchDoubleTap += SimpleTouchManager_DoubleTap;
	}

	protected override void CustomDispose()
	{
		HideHint();
		_hint = null;

		SimpleTouchManager.AbortTouch();
		_touchFocus = null;
		_swapSource = null;
		_swapDest = null;

		State.Phase.ChangedEvent -= OnPhaseChange;
		State.PendingPhase.ChangedEvent -= OnPendingPhaseChange;

		SimpleTouchManager.TouchBegan -= SimpleTouchManager_TouchBegan;
		SimpleTouchManager.TouchMoved -= SimpleTouchManager_TouchMoved;
		SimpleTouchManager.TouchEnded -= SimpleTouchManager_TouchEnded;
		SimpleTouchManager.TouchDoubleTap -= SimpleTouchManager_DoubleTap;

		Parent = null;
	}

	#endregion

	#region Lock and Unlock handling

	/// <summary>
	/// Entering WaitingForStaticMove unlocks on the next frame and also arms hints. The
	/// dynamic-move and slingshot phases unlock at once without hints, and every other phase locks.
	/// </summary>
	protected void OnPhaseChange(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
	{
		if (newValue == Match3State.PlayPhase.WaitingForStaticMove)
			Updater.ExecuteNextFrame(() => CheckUnlock(true));
		else if (newValue == Match3State.PlayPhase.WaitingForDynamicMove)
			CheckUnlock(false);
		else if (newValue == Match3State.PlayPhase.StartSlingshotBoost)
			CheckUnlock(false);
		else
			CheckLock();
	}

	protected void OnPendingPhaseChange(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
	{
		// A pending phase locks early unless it is None, a waiting phase or the slingshot start.
		switch (newValue)
		{
			case Match3State.PlayPhase.None:
			case Match3State.PlayPhase.WaitingForStaticMove:
			case Match3State.PlayPhase.WaitingForDynamicMove:
			case Match3State.PlayPhase.StartSlingshotBoost:
				break;
			default:
				CheckLock();
				break;
		}
	}

	private void CheckLock()
	{
		if (IsLocked)
			return;

		// Because && binds tighter than ||, a pending PrepForEndgame defers the lock whether or
		// not a swap is running. A current PrepForEndgame defers it only while a swap is in
		// progress.
		if (IsSwapInProgress && Parent.State.Phase.Value == Match3State.PlayPhase.PrepForEndgame
			|| Parent.State.PendingPhase.Value == Match3State.PlayPhase.PrepForEndgame)
		{
			_pendingLock = true;
			return;
		}

		HideHint();
		_hint = null;

		SimpleTouchManager.AbortTouch();
		_touchFocus = null;
		_swapSource = null;
		_swapDest = null;

		IsLocked = true;
	}

	/// <summary>
	/// Runs after a swap completes, applying a lock that was deferred and then clearing the flag.
	/// </summary>
	private void CheckPendingLock()
	{
		if (_pendingLock)
			CheckLock();
		_pendingLock = false;
	}

	private void CheckUnlock(bool isStatic)
	{
		// Hints are re-armed on a static unlock even when the selector is already unlocked.
		if (isStatic)
			CheckEnableHint();

		if (!IsLocked)
			return;

		SetMovePhase(MovePhase.WaitingForTouch);

		SimpleTouchManager.AbortTouch();
		_touchFocus = null;
		_swapSource = null;
		_swapDest = null;

		IsLocked = false;
		IsSwapInProgress = false;
	}

	#endregion

	#region Hinting logic

	/// <summary>
	/// Only one cyclic hint timer exists at a time. If the move list has no hint, no timer starts.
	/// </summary>
	private void CheckEnableHint()
	{
		if (_hintAction != null)
			return;

		_hint = State.MoveList.FindHint();

		if (_hint != null)
			_hintAction = Updater.ExecuteCyclicUntilRemoved(ShowHint, Match3Data.Global.TimeBetweenHints);
	}

	/// <summary>
	/// For each matched target, the gem that would move is nudged toward its partner. For example,
	/// if the hint swaps (2,3) and (2,4) and (2,3) is a target, the gem at (2,4) is nudged toward
	/// (2,3). Any other target just pulses in place. Nothing is shown during a swap.
	/// </summary>
	private void ShowHint()
	{
		if (IsSwapInProgress || _hint == null || _hint.Result == null)
			return;

		for (int i = 0; i < _hint.Result.TargetCount; i++)
		{
			CellCoord target = _hint.Result.Targets[i];

			if (target == _hint.First)
			{
				target = _hint.Second;
				GemView gem = GemLayer.TryGetGemAt(target.Row, target.Col);
				
				if (gem != null)
				{
					gem.TriggerReset();
					gem.TriggerHint(Match3.FindDirection(target, _hint.First));
				}
			}
			else if (target == _hint.Second)
			{
				target = _hint.First;
				GemView gem = GemLayer.TryGetGemAt(target.Row, target.Col);
				if (gem != null)
				{
					gem.TriggerReset();
					gem.TriggerHint(Match3.FindDirection(target, _hint.Second));	
				}
			}
			else
			{
				GemView gem = GemLayer.TryGetGemAt(target.Row, target.Col);
				
				if (gem != null)
				{
					gem.TriggerReset();
					gem.TriggerHintStationary();
				}
			}
		}
	}

	/// <summary>
	/// Stops the timer and resets the gems at the hint's targets. _hint itself is left for the
	/// caller to clear.
	/// </summary>
	private void HideHint()
	{
		if (_hintAction == null)
			return;
		Updater.RemoveAction(_hintAction);

		if (_hint != null && _hint.Result != null)
		{
			for (int i = 0; i < _hint.Result.TargetCount; i++)
			{
				CellCoord target = _hint.Result.Targets[i];
				GemView gem = GemLayer.TryGetGemAt(target.Row, target.Col);

				if (gem != null)
				{
					gem.TriggerReset();
				}
			}
		}

		_hintAction = null;
	}

	#endregion

	#region Touch handling

	private void SimpleTouchManager_TouchBegan(GameObject obj)
	{
		GemView gem = obj.GetComponent<GemView>();

		// A touch is ignored while locked, at the end of the game, on a non-gem object, during a
		// swap, on a locked cell or while moves are restricted.
		if (IsLocked || State.Board.Hud.IsEndOfGame || gem == null || IsSwapInProgress || State.Board.Cells[gem.Row, gem.Col].IsLocked || State.AreMovesRestricted)
			return;

		_touchFocus = gem;

		if (State.Phase == Match3State.PlayPhase.StartSlingshotBoost)
		{
			// In slingshot mode, the touched gem is launched if it has a blocker or is not immune
			// to the slingshot, and input then locks. An immune gem with no blocker just shakes.
			if (_touchFocus.Gem.TryGetNextBlocker() != null || !_touchFocus.Gem.Data.HasProperty(Match3.GemProperties.ImmuneToSlingShot))
			{
				State.ExecuteSlingshot(_touchFocus.Gem);
				_touchFocus = null;
				CheckLock();
			}
			else
			{
				_touchFocus.TriggerShake();
				_touchFocus = null;
			}
		}
		else
		{
			if (_touchFocus.Gem.IsSwappable)
			{
				SetMovePhase(MovePhase.TouchInProgress);
			}
			else
			{
				gem.TriggerShake();
				CheckEnableHint();
			}
		}
	}

	/// <summary>
	/// A direction needs the main axis beyond SwapThreshold1 and the other axis under
	/// SwapThreshold2. With thresholds of 10 and 5, a delta of (12, 3) swaps right to column +1,
	/// while (12, 7) does nothing. Up means row − 1, and the target may lie off the board.
	/// </summary>
	private void SimpleTouchManager_TouchMoved(GameObject obj, Vector3 delta)
	{
		if (_touchFocus == null)
			return;

		if (IsSwapInProgress || obj != _touchFocus.gameObject)
			return;

		if (delta.x < -Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.y) < Match3Data.Global.SwapThreshold2)
		{
			_swapDirection = Match3.Direction.Left;
			ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row, _touchFocus.Col - 1);
		}
		else if (delta.x > Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.y) < Match3Data.Global.SwapThreshold2)
		{
			_swapDirection = Match3.Direction.Right;
			ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row, _touchFocus.Col + 1);
		}
		else if (delta.y > Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.x) < Match3Data.Global.SwapThreshold2)
		{
			_swapDirection = Match3.Direction.Up;
			ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row - 1, _touchFocus.Col);
		}
		else if (delta.y < -Match3Data.Global.SwapThreshold1 && Mathf.Abs(delta.x) < Match3Data.Global.SwapThreshold2)
		{
			_swapDirection = Match3.Direction.Down;
			ProcessMove(_touchFocus.Row, _touchFocus.Col, _touchFocus.Row + 1, _touchFocus.Col);
		}
	}

	/// <summary>
	/// Clears the focus gem, and re-arms hints only when no swap is animating.
	/// </summary>
	private void SimpleTouchManager_TouchEnded(GameObject arg1, Vector3 arg2)
	{
		_touchFocus = null;
		if(!IsSwapInProgress)
			CheckEnableHint();
	}
	
	/// <summary>
	/// A double tap asks the state for a move whose source and destination are the same cell, with
	/// the flag set to true. On success the move completes at once, without a swap animation.
	/// </summary>
	private void SimpleTouchManager_DoubleTap(GameObject obj)
	{
		GemView gem = obj.GetComponent<GemView>();
		if (gem == null)
		{
			return;
		}
		CellElement cell = State.Board.Cells[gem.Row,gem.Col];
		
		if (IsLocked || IsSwapInProgress || gem == null || cell.IsLocked || State.AreMovesRestricted)
		{
			return;
		}
		
		bool isValid = State.TryStartMove(gem.Gem.Coord, gem.Gem.Coord, true);
		if (isValid)
		{
			State.OnCompleteMove();
			_hint = null;
			SetMovePhase(MovePhase.WaitingForTouch);
		}
	}

	/// <summary>
	/// Locked cells, a source with no swappable gem, or a destination that is off the board, not an
	/// empty container and not a swappable gem all return input to waiting. An empty-container
	/// destination leaves _swapDest null, so only one gem animates. TryStartMove decides whether
	/// the swap is valid, a merge or a bad swap.
	/// </summary>
	public void ProcessMove(int row1, int col1, int row2, int col2)
	{
		_swapSource = null;
		_swapDest = null;

		_touchFocus = null;

		if (State.Board.Cells[row1, col1].IsLocked || (State.Board.IsOnBoard(row2, col2) && State.Board.Cells[row2, col2].IsLocked))
		{
			SetMovePhase(MovePhase.WaitingForTouch);
			CheckEnableHint();
			return;
		}

		bool row1HasGem = State.Board.HasSwappableGem(row1, col1);
		bool row2IsOnBoard = State.Board.IsOnBoard(row2, col2) && (State.Board.Cells[row2, col2].IsEmptyContainer() || State.Board.HasSwappableGem(row2, col2));

		if (!row1HasGem || !row2IsOnBoard)
		{
			if (_swapSource != null)
			{
				_swapSource.TriggerShake();
				CheckEnableHint();
			}

			SetMovePhase(MovePhase.WaitingForTouch);
			return;
		}

		_swapSource = Board.GemLayerView.TryGetGemAt(row1, col1);
		_swapSourceCoord = CellCoord.Create(row1, col1);
		_swapDest = Board.GemLayerView.TryGetGemAt(row2, col2);
		_swapDestCoord = CellCoord.Create(row2, col2);

		bool isValid = State.TryStartMove(CellCoord.Create(row1, col1), CellCoord.Create(row2, col2), false);

		if (isValid)
		{
			if (State.Move.Result.Type == Match3.MatchType.Merge)
				_swapType = SwapType.Merge;
			else
				_swapType = SwapType.Valid;
		}
		else
		{
			_swapType = SwapType.StartBadSwap;
		}

		SetMovePhase(MovePhase.StartSwap);
		_touchFocus = null;
	}

	#endregion

	#region Swap handling

	private void SetMovePhase(MovePhase phase)
	{
		// Setting the current phase again does nothing, which also stops re-entrant calls from
		// repeating a phase's work.
		if (_movePhase == phase)
			return;

		_movePhase = phase;

		switch (phase)
		{
			case MovePhase.WaitingForTouch:
				IsSwapInProgress = false;
				break;

			case MovePhase.TouchInProgress:
				HideHint();
				break;

			// Starts the source animation and, if there is one, the destination animation, and
			// locks both cells. _swapsLeft ends at 1 or 2 to match the number of OnSwapComplete
			// callbacks expected. The phase then moves straight on to SwapInProgress.
			case MovePhase.StartSwap:
				IsSwapInProgress = true;

				_swapSource.TriggerReset();
				_swapSource.TriggerSwap(_swapDirection, true, OnSwapComplete, _swapType == SwapType.Merge);
				State.Board.DynamicChecker.ProcessStartSwap(_swapSource.Gem);

				State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].LockForSwapping();

				_swapsLeft = 1;

				if (_swapDest != null)
				{
					_swapDest.TriggerReset();
					_swapDest.TriggerSwap(Match3.OppositeDirection(_swapDirection), false, OnSwapComplete, _swapType == SwapType.Merge);
					State.Board.DynamicChecker.ProcessStartSwap(_swapDest.Gem);
					_swapsLeft++;
				}

				State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].LockForSwapping();

				SetMovePhase(MovePhase.SwapInProgress);
				break;

			case MovePhase.SwapInProgress:
				break;

			// Unlocks both cells, then completes the move as either a merge at the destination or
			// a normal move. WaitingForTouch is set before CheckPendingLock, so IsSwapInProgress
			// is already false when a deferred lock is checked.
			case MovePhase.SwapComplete:

				State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
				State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();

				if (_swapType == SwapType.Merge)
				{
					State.OnCompleteMergeMove(_swapDestCoord);
				}
				else
				{
					State.Board.DynamicChecker.ProcessEndSwap(_swapSource.Gem);
					if (_swapDest != null) State.Board.DynamicChecker.ProcessEndSwap(_swapDest.Gem);
					State.OnCompleteMove();
				}

				_hint = null;
				SetMovePhase(MovePhase.WaitingForTouch);
				
				CheckPendingLock();

				break;
		}
	}

	/// <summary>
	/// Called once for each animated gem, and acts only on the last call. Each non-merge pass swaps
	/// the gems on the board model, so a bad swap is swapped twice: out, then back after the
	/// reversed StartSwap replays. This leaves the board as it started.
	/// </summary>
	private void OnSwapComplete(GemView gem)
	{
		_swapsLeft--;
		if (_swapsLeft == 0) // this is to determine if both swaps have been completed
		{
			if (_swapType != SwapType.Merge)
				State.Board.SwapGems(_swapSourceCoord.Row, _swapSourceCoord.Col, _swapDestCoord.Row, _swapDestCoord.Col);

			switch (_swapType)
			{

				case SwapType.Valid:
				case SwapType.Merge:

					FunnelAnalyticsManager.FireFunnelEvent("01600_match_success");
					
					Updater.ExecuteNextFrame(() =>
					{
						SetMovePhase(MovePhase.SwapComplete);
					});

					break;

				case SwapType.StartBadSwap:

					_swapDirection = Match3.OppositeDirection(_swapDirection);
					_swapType = SwapType.FinishBadSwap;
					
					Updater.ExecuteNextFrame(() =>
					{
						SetMovePhase(MovePhase.StartSwap);
					});
				
					break;

				case SwapType.FinishBadSwap:
					
					SetMovePhase(MovePhase.WaitingForTouch);

					State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
					State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();

					State.Board.Cells[_swapSourceCoord.Row, _swapSourceCoord.Col].UnlockForSwapping();
					State.Board.Cells[_swapDestCoord.Row, _swapDestCoord.Col].UnlockForSwapping();

					State.Board.DynamicChecker.ProcessEndSwap(_swapSource.Gem);
					if (_swapDest != null) State.Board.DynamicChecker.ProcessEndSwap(_swapDest.Gem);

					CheckEnableHint();
				
					break;
			}
		}
	}

	#endregion

	#region Member data

	/// <summary>
	/// SwapType also tracks which leg of a bad swap is running, from StartBadSwap to FinishBadSwap.
	/// </summary>
	private enum MovePhase { WaitingForTouch, TouchInProgress, StartSwap, SwapInProgress, SwapComplete }
	private enum SwapType { Valid, Merge, StartBadSwap, FinishBadSwap }

	private MovePhase _movePhase;
	private ValidMove _hint;
	private UpdateableAction _hintAction;

	private GemView _touchFocus;

	private Match3.Direction _swapDirection;

	private GemView _swapSource;
	private GemView _swapDest;
	private CellCoord _swapSourceCoord;
	private CellCoord _swapDestCoord;
	/// <summary>
	/// The number of gem swap animations still running for the current swap.
	/// </summary>
	private int _swapsLeft;
	private SwapType _swapType;
	/// <summary>
	/// Set when CheckLock defers during the endgame, and consumed by CheckPendingLock after the
	/// swap finishes.
	/// </summary>
	private bool _pendingLock;

	#endregion
}
}
