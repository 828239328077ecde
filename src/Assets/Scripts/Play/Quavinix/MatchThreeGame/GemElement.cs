/*
 * Simulates one gem on the board. A gem is created detached by name and placed by a snap, emit,
 * spawn, swap or widget spawn; each frame UpdateSimulation either looks for a free cell below or
 * advances an accelerating fall. Moves tell the old and new CellElement through their Notify
 * methods, so the cells' Gem and OutgoingGem follow the gem. Ice, Chain and Box blockers change
 * mobility, swapping and matching, and UpdateSyntheticProperties recomputes the cached flags after
 * blocker changes.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
  public class GemElement : OnboardElement
  {
    /// <summary>
    /// Detached means not yet placed, Static means resting in a cell, and Moving means between
    /// PrevCell and Cell during a fall.
    /// </summary>
    public enum GemStateType
    {
      Detached,
      Static,
      Moving
    }

    public event Action<GemElement> MovedEvent;
    public event Action<GemElement> MoveCompleteEvent;
    public event Action<GemElement> AllBlockersRemovedEvent;
    public GemData Data { get; private set; }
    public string Name { get { return Data.Name; } }
    public Match3.Color Color { get { return Data.Color; } }
    public Match3.GemEffect Effect { get { return Data.Effect; } }
    public GemStateType GemState { get; private set; }
    public CellElement Cell { get; private set; }
    public CellElement PrevCell { get; private set; }
    /// <summary>
    /// Progress through the current one-cell move: past 0.5 the previous cell is released, past 1.0
    /// the move ends and any excess carries into the next move.
    /// </summary>
    public float ParametricMoveDistance { get; private set; }
    public bool IsStatic { get { return GemState == GemStateType.Static; } }
    public float DynamicCheckTime { get; set; }

    /// <summary>
    /// These getters combine cached flags with live state, so a gem pending destruction or not
    /// Static is never swappable, immobile or matchable, whatever its blockers.
    /// </summary>
    public bool IsSwappable { get { return !IsPendingDestruction && GemState == GemStateType.Static && _isSwappable; } }
    public bool IsBomb
    {
      get
      {
        return (Color == Match3.Color.HorzBomb ||
                Color == Match3.Color.VertBomb ||
                Color == Match3.Color.RadialBomb ||
                Color == Match3.Color.RainbowBomb);
      }
    }

    public bool IsImmobile { get { return !IsPendingDestruction && GemState == GemStateType.Static && _isImmobile; } }
    public bool IsMatchable { get { return !IsPendingDestruction && GemState == GemStateType.Static && _isMatchable; } }
    public bool IsImmobilizedByChain { get; private set; }
    public bool IsImmobilizedByBox { get; private set; }
    public bool HasBlockers { get; private set; }
    public BlockerElement Ice { get; private set; }
    public BlockerElement Chain { get; private set; }
    public BlockerElement Box { get; private set; }
    public bool WasShuffled { get; set; }
    public bool IsPendingDestruction { get; private set; }
    private float _currentVel;
    /// <summary>
    /// Distance past 1.0 left over from the last finished move, used as the starting progress of
    /// the next one so a fast fall loses no distance.
    /// </summary>
    private float _overshoot;
    /// <summary>
    /// Cached by UpdateSyntheticProperties and read only through the public getters above.
    /// </summary>
    private bool _isSwappable;
    private bool _isImmobile;
    private bool _isMatchable;

    /// <summary>
    /// A new gem has no coordinates and no cell until a placement method runs.
    /// </summary>
    public GemElement(BoardState state, string gemName) : base(state, UNDEFINED_COORD, UNDEFINED_COORD)
    {
      Data = Match3Data.Gems[gemName];
      Cell = null;
      GemState = GemStateType.Detached;
      IsPendingDestruction = false;
      UpdateSyntheticProperties();
    }

    public GemElement(BoardState state, GemElement clone) : base(state, clone)
    {
      Data = clone.Data;
      Cell = state.Cells[Row, Col];
      GemState = clone.GemState;
    }

    public void CopyData(GemElement that)
    {
      base.CopyData(that);

      Data = that.Data;
      GemState = that.GemState;
      // Looked up from the coordinates base.CopyData just copied, so the target State needs a cell
      // at that position.
      Cell = State.Cells[Row, Col];      
      IsImmobilizedByChain = that.IsImmobilizedByChain;
      IsImmobilizedByBox = that.IsImmobilizedByBox;
      HasBlockers = that.HasBlockers;

      // Blocker copies are created only when missing, subscribing to OnBlockerDestroyed at that
      // moment, and are then overwritten from the source with this gem as owner.
      if(that.Ice != null)
      {
        if(Ice == null)
        {
          Ice = new BlockerElement(State, that.Ice);
          Ice.DestroyedEvent += OnBlockerDestroyed;
        }

        Ice.CopyData(that.Ice, this);
      }
      else
      {
        Ice = null;
      }

      if(that.Chain != null)
      {
        if(Chain == null)
        {
          Chain = new BlockerElement(State, that.Chain);
          Chain.DestroyedEvent += OnBlockerDestroyed;
        }

        Chain.CopyData(that.Chain, this);
      }
      else
      {
        Chain = null;
      }

      if(that.Box != null)
      {
        if(Box == null)
        {
          Box = new BlockerElement(State, that.Box);
          Box.DestroyedEvent += OnBlockerDestroyed;
        }

        Box.CopyData(that.Box, this);
      }
      else
      {
        Box = null;
      }

      WasShuffled = that.WasShuffled;
      IsPendingDestruction = that.IsPendingDestruction;
      _isSwappable = that._isSwappable;
      _isImmobile = that._isImmobile;
      _isMatchable = that._isMatchable;
    }

    /// <summary>
    /// Builds blockers from level content with their HP. Only Chain and Box set the immobilized
    /// flags; Ice immobility is read from its Mobility in UpdateSyntheticProperties.
    /// </summary>
    public void CreateInitialBlockers(CellContentModel content)
    {
      if(content.Ice != null)
      {
        Ice = new BlockerElement(State, content.Ice.Name, this, content.Ice.HP);
        Ice.DestroyedEvent += OnBlockerDestroyed;
      }

      if(content.Chain != null)
      {
        Chain = new BlockerElement(State, content.Chain.Name, this, content.Chain.HP);
        Chain.DestroyedEvent += OnBlockerDestroyed;
        IsImmobilizedByChain = (Chain.Mobility == Match3.MobilityModifier.Immobilize);
      }
      else
      {
        IsImmobilizedByChain = false;
      }

      if(content.Box != null)
      {
        Box = new BlockerElement(State, content.Box.Name, this, content.Box.HP);
        Box.DestroyedEvent += OnBlockerDestroyed;
        IsImmobilizedByBox = (Box.Mobility == Match3.MobilityModifier.Immobilize);
      }
      else
      {
        IsImmobilizedByBox = false;
      }

      HasBlockers = (Ice != null || Chain != null || Box != null);

      UpdateSyntheticProperties();
    }

    protected override void CustomDispose()
    {
      Data = null;
      Cell = null;
      PrevCell = null;
      
      if(Ice != null)
      {
        Ice.DestroyedEvent -= OnBlockerDestroyed;
        Ice = null;
      }

      if(Chain != null)
      {
        Chain.DestroyedEvent -= OnBlockerDestroyed;
        Chain = null;
      }

      if(Box != null)
      {
        Box.DestroyedEvent -= OnBlockerDestroyed;
        Box = null;
      }
    }

    public override TypeOfElement ElementType { get { return TypeOfElement.Gem; } }

    /// <summary>
    /// A gem is swappable when its data allows swaps and every blocker has NoChange mobility,
    /// immobile when any blocker immobilizes it, and matchable when every blocker is Matchable. For
    /// example, a gem with only a Matchable Ice that immobilizes is matchable but not swappable.
    /// </summary>
    public void UpdateSyntheticProperties()
    {
      _isSwappable = (!Data.HasProperty(Match3.GemProperties.Unswapable) &&
                  (Ice == null || Ice.Mobility == Match3.MobilityModifier.NoChange) && 
                  (Chain == null || Chain.Mobility == Match3.MobilityModifier.NoChange) &&
                  (Box == null || Box.Mobility == Match3.MobilityModifier.NoChange));

      _isImmobile = ((Ice != null && Ice.Mobility == Match3.MobilityModifier.Immobilize) ||
                    IsImmobilizedByChain ||
                    IsImmobilizedByBox);

      _isMatchable = (Ice == null || Ice.HasProperty(Match3.BlockerProperties.Matchable)) &&
                     (Chain == null || Chain.HasProperty(Match3.BlockerProperties.Matchable)) &&
                     (Box == null || Box.HasProperty(Match3.BlockerProperties.Matchable));

      // Only a change of HasBlockers from true to false queues the gem for a dynamic check and
      // raises AllBlockersRemovedEvent.
      bool prevHasBlockers = HasBlockers;
      HasBlockers = (Ice != null || Chain != null || Box != null);
      if (!HasBlockers && prevHasBlockers)
      {
        State.DynamicChecker.AddCandidate(this);

        if (AllBlockersRemovedEvent != null)
        {
          AllBlockersRemovedEvent(this);
        }
      }
    }

    public void MarkAsPendingDestruction()
    {
      IsPendingDestruction = true;
      UpdateSyntheticProperties();
    }

    /// <summary>
    /// Clears only the flag; _isImmobile keeps its old value until UpdateSyntheticProperties runs.
    /// </summary>
    public void MarkAsChainMobilized()
    {
      IsImmobilizedByChain = false;
    }

    public void MarkAsBoxMobilized()
    {
      IsImmobilizedByBox = false;
    }

    public void SnapGem(CellCoord coord)
    {
      SnapGem(coord.Row, coord.Col);
    }

    /// <summary>
    /// Places the gem at rest with no move in progress. NotifyEntering also sets the cell's
    /// fill-direction flag from PrevCell.
    /// </summary>
    public void SnapGem(int row, int col)
    {
      SetCoord(row, col);

      Cell = State.Cells[Row, Col];

      Cell.NotifyEntering(this);

      GemState = GemStateType.Static;
      _overshoot = 0;
    }

    /// <summary>
    /// Registers the gem in the emitter cell as Static, so MoveGemTo starts the fall at drop
    /// velocity from rest, then moves it straight into the cell below.
    /// </summary>
    public void EmitGem(int row, int col)
    {
      SetCoord(row, col);

      Cell = State.Cells[Row, Col];

      Cell.NotifyEmit(this);

      GemState = GemStateType.Static;
      _overshoot = 0;

      MoveGemTo(Cell.Downstream);
    }

    public void SpawnGem(int row, int col)
    {
      SetCoord(row, col);

      Cell = State.Cells[Row, Col];

      Cell.NotifySpawn(this);

      GemState = GemStateType.Static;
      _overshoot = 0;
    }

    /// <summary>
    /// MovedEvent fires before the state is set to Static, so listeners still see the earlier
    /// GemState.
    /// </summary>
    public void SwapGemTo(int row, int col)
    {
      SetCoord(row, col);

      Cell = State.Cells[Row, Col];
      Cell.NotifySwapIn(this);

      _overshoot = 0;

      if(MovedEvent != null)
      {
        MovedEvent(this);
      }

      GemState = GemStateType.Static;
    }

    /// <summary>
    /// NotifyWidgetSpawn also releases one swap lock on the cell.
    /// </summary>
    public void WidgetSpawnGem(int row, int col)
    {
      SetCoord(row, col);

      Cell = State.Cells[Row, Col];     
      Cell.NotifyWidgetSpawn(this);

      GemState = GemStateType.Static;
      _overshoot = 0;
    }

    /// <summary>
    /// The old cell moves the gem to OutgoingGem, the new cell takes it as Gem, and the coordinates
    /// jump to the target at once while ParametricMoveDistance tracks visual progress. From rest
    /// the move starts at drop velocity and 0; mid-fall it keeps its speed and starts at the
    /// overshoot, so 1.15 carries in as 0.15.
    /// </summary>
    protected void MoveGemTo(CellElement cell)
    {
      PrevCell = Cell;
      PrevCell.NotifyExiting(this);
      Cell = cell;
      SetCoord(Cell.Row, Cell.Col);
      Cell.NotifyEntering(this);

      if(GemState == GemStateType.Static)
      {
        _currentVel = Match3Data.Global.DropVelocity;
        ParametricMoveDistance = 0;
        _overshoot = 0;
      }
      else
      {
        ParametricMoveDistance = _overshoot;
        _overshoot = 0;
      }

      GemState = GemStateType.Moving;
    }

    public void UpdateSimulation(float timeDelta)
    {
      switch(GemState)
      {
        case GemStateType.Detached:
        {
          // currently a no-op
          break;
        }
        case GemStateType.Static:
        {
          if(IsMovable())
          {
            CheckStartFalling();
          }
          break;
        }
        case GemStateType.Moving:
        {

          float prevParamDistance = ParametricMoveDistance;
          float delta = _currentVel * timeDelta;

          // if frame rate is SUPER low, constrain this to least possible time for a drop to avoid skipping enter/exit events
          delta = Math.Min(delta, 0.4f);

          // With delta at most 0.4, one frame cannot go from below 0.5 to above 1.0, which the
          // if/else-if below relies on to fire both steps.
          ParametricMoveDistance += delta;

          // Velocity grows by DropAccel per unit time up to MaxVelocity, and the new speed applies
          // from the next frame.
          _currentVel += Match3Data.Global.DropAccel * timeDelta;
          _currentVel = Math.Min(_currentVel, Match3Data.Global.MaxVelocity);

          // if over half the distance has been reached, notify the middle point has been passed
          if(prevParamDistance < 0.5f && ParametricMoveDistance > 0.5f)
          {
            PrevCell.NotifyExited(this);
          }
          else if(ParametricMoveDistance > 1.0f)
          {
            // The move has ended: the gem keeps the excess and tries to go straight into another
            // move, coming to rest with zero overshoot only when no cell accepts it.
            _overshoot = ParametricMoveDistance - 1.0f;

            if(CheckStartFalling() == false)
            {
              GemState = GemStateType.Static;
              _overshoot = 0;              
            }
          }

          if(MovedEvent != null)
          {
            MovedEvent(this);
          }

          // Settling is reported only when the gem stopped this frame; a gem that went on into a
          // new move stays Moving and reports nothing.
          if(GemState == GemStateType.Static)
          {
            if(MoveCompleteEvent != null)
            {
              MoveCompleteEvent(this);
            }

            State.NotifyGemSettled(this);
          }
          
          break;
        }
      }
    }

    /// <summary>
    /// Checks Box, then Chain, then Ice, and returns the first with PendingHP above 0. The three
    /// fatigue getters below use the same order with an extra property filter.
    /// </summary>
    public BlockerElement TryGetNextBlocker()
    {
      if(Box != null && Box.PendingHP > 0)
      {
        return Box;
      }
      else if(Chain != null && Chain.PendingHP > 0)
      {
        return Chain;
      }
      else if(Ice != null && Ice.PendingHP > 0)
      {
        return Ice;
      }
      
      return null;
    }

    public BlockerElement GetBlockerFatiguableByBomb()
    {
      if(Box != null && !Box.HasProperty(Match3.BlockerProperties.ImmuneToBombs) && Box.PendingHP > 0)
      {
        return Box;
      }
      else if(Chain != null && !Chain.HasProperty(Match3.BlockerProperties.ImmuneToBombs) && Chain.PendingHP > 0)
      {
        return Chain;
      }     
      else if(Ice != null && !Ice.HasProperty(Match3.BlockerProperties.ImmuneToBombs) && Ice.PendingHP > 0)
      {
        return Ice;
      }

      return null;
    }

    public BlockerElement GetBlockerFatiguableByMatch()
    {
      if(Box != null && Box.HasProperty(Match3.BlockerProperties.Matchable) && Box.PendingHP > 0)
      {
        return Box;
      }
      else if(Chain != null && Chain.HasProperty(Match3.BlockerProperties.Matchable) && Chain.PendingHP > 0)
      {
        return Chain;
      }     
      else if(Ice != null && Ice.HasProperty(Match3.BlockerProperties.Matchable) && Ice.PendingHP > 0)
      {
        return Ice;
      }

      return null;
    }

    public BlockerElement GetBlockerFatiguableByAdjacentMatch()
    {
      if(Box != null && !Box.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Box.PendingHP > 0)
      {
        return Box;
      }
      else if(Chain != null && !Chain.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Chain.PendingHP > 0)
      {
        return Chain;
      }     
      else if(Ice != null && !Ice.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Ice.PendingHP > 0)
      {
        return Ice;
      }

      return null;
    }

    /// <summary>
    /// Here order does not matter, and a Fatigable gem with no eligible blocker still counts.
    /// </summary>
    public override bool IsFatigableViaAdjacentMatch
    {
      get
      {
        return ((Ice != null && !Ice.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Ice.PendingHP > 0) ||
                (Chain != null && !Chain.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Chain.PendingHP > 0) ||
                (Box != null && !Box.HasProperty(Match3.BlockerProperties.ImmuneToFatigue) && Box.PendingHP > 0) ||
                (Data.HasProperty(Match3.GemProperties.Fatigable)));
      }
    }

    public bool IsDoubleTappable()
    {
      return (IsStatic && !HasBlockers && Data.HasProperty(Match3.GemProperties.DoubleTappable));
    }

    public bool IsMovable()
    {
      return (Cell.IsLocked == false &&
              (Ice == null || Ice.Mobility != Match3.MobilityModifier.Immobilize) &&
              (Chain == null || Chain.Mobility != Match3.MobilityModifier.Immobilize) &&
              (Box == null || Box.Mobility != Match3.MobilityModifier.Immobilize));
    }

    /// <summary>
    /// Destroyable only when no blocker can absorb adjacent fatigue, so blockers are worn down
    /// first.
    /// </summary>
    public bool IsDestroyableByAdjacentFatigue()
    {
      return (GetBlockerFatiguableByAdjacentMatch() == null && Data.HasProperty(Match3.GemProperties.Fatigable));
    }

    public override string ToString()
    {
      return string.Format("Gem: {0}", Data.Name);
    }

    /// <summary>
    /// Methods given to MatchCalculator such that gems in the calculator
    /// that fall don't bubble chain events or fall without transitioning
    /// as a shuffled gem.
    /// </summary>
    public bool MCFall()
    {
      // Any move is started and then the state is forced to Static with PrevCell released at once,
      // so the gem jumps one cell without animating.
      if(IsMovable())
      {
        bool startedFalling = CheckStartFalling();
        if(PrevCell != null && startedFalling)
        {
          PrevCell.NotifyExited(this);
        }
        GemState = GemStateType.Static;

        return startedFalling;
      }
      else
      {
        GemState = GemStateType.Static;

        return false;
      }
    }

    /// <summary>
    /// Prefers straight down, then the diagonals. A gem in a consumer never leaves, and a dropper
    /// enters a consumer below only when that consumer is empty.
    /// </summary>
    protected bool CheckStartFalling()
    {
      if(Cell.IsLocked || Cell.CellType == Match3.CellType.Consumer)
      {
        return false;
      }

      // decide if gem is ready to move to next available (vertical) container
      if(Cell.Downstream != null)
      {
        // if cell is a consumer that is accepting missiles, allow to fall into the cell
        if(Cell.Downstream.CellType == Match3.CellType.Consumer &&
           Data.IsDropper &&
           Cell.Gem.TryGetNextBlocker() == null)
        {
          if(Cell.Downstream.Gem == null)
          {
            MoveGemTo(Cell.Downstream);
            return true;
          }
          else
          {
            return false;
          }
        }

        if(Cell.Downstream.HasGem() && Cell.Downstream.Gem.IsPendingDestruction)
        {
          // downstream gem will soon no longer be.
          // expected state to be AcceptingUpstream = true, However Expected result is not moving, falling is addressed after the match event is processed.
          return false;
        }
        else if(Cell.Downstream.IsAcceptingUpstream())
        {
          MoveGemTo(Cell.Downstream);
          return true;
        }
      }

      // Each diagonal neighbour uses the acceptance check for the opposite side: the lower-left
      // cell must accept from its upper right.
      bool diagLeftAccepting = (Cell.DownstreamLeft != null) && Cell.DownstreamLeft.IsAcceptingDiagonalRight();
      bool diagRightAccepting = (Cell.DownstreamRight != null) && Cell.DownstreamRight.IsAcceptingDiagonalLeft();

      // decide if gem is ready to move diagonally
      if(diagLeftAccepting)
      {
        // When both diagonals accept, the side alternates: a last exit to the left sends this gem
        // right, and the next one goes left again.
        if(!diagRightAccepting || !Cell.LastDiagonalExitedLeft)
        {
          Cell.LastDiagonalExitedLeft = true;
          MoveGemTo(Cell.DownstreamLeft);
          return true;
        }
      }

      if(diagRightAccepting)
      {
        Cell.LastDiagonalExitedLeft = false;
        MoveGemTo(Cell.DownstreamRight);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Clears the matching reference and its immobilized flag, then recomputes, which raises
    /// AllBlockersRemovedEvent when this was the last blocker.
    /// </summary>
    protected void OnBlockerDestroyed(BlockerElement blocker)
    {
      if(blocker == Ice)
      {
        Ice = null;
      }
      else if(blocker == Chain)
      {
        IsImmobilizedByChain = false;
        Chain = null;
      }
      else if(blocker == Box)
      {
        IsImmobilizedByBox = false;
        Box = null;
      }

      UpdateSyntheticProperties();
    }
  }
}
