/*
 * A cell that creates new gems. Each emit builds a gem, registers it in this cell and at once
 * starts it falling into the cell below, and UpdateSimulation raises GemEmittedEvent for each gem
 * made.
 */
using System;

namespace Quavinix.MatchThreeGame
{
  public class EmitterElement : CellElement
  {
    public event Action<GemElement> GemEmittedEvent;

    public EmitterElement(BoardState state, int row, int col) : base(state, row, col)
    {
    }

    public void UpdateSimulation()
    {
      GemElement gem = Emit();

      if(gem != null)
      {
        if(GemEmittedEvent != null)
        {
          GemEmittedEvent(gem);
        }
      }
    }

    public GemElement Emit(string gemName = "")
    {
      GemElement emittedGem = null;

      // Emits only when no gem is still leaving this cell and the cell below is empty and
      // unlocked; otherwise it returns null. Downstream must exist.
      if(OutgoingGem == null && Downstream.Gem == null && !Downstream.IsLocked)
      {
        if(gemName == string.Empty) // if no gem specified, select next from base factory generation
        {
          GemData newGemData = null;
          // A dropper-capable gem is drawn only when this emitter holds the state's dropper token
          // and more droppers are allowed.
          if(Content.EmitDroppers == true && 
             State.AdditionalDroppersAllowed == true && 
             State.EmitterWithDropperToken.Ruid == Ruid)
          {
            newGemData = State.Factory.NextGem();
          }
          else
          {
            newGemData = State.Factory.NextGemNoDroppers();
          }

          gemName = newGemData.Name;
        }

        emittedGem = new GemElement(State, gemName);
        if(emittedGem.Data.IsDropper)
        {
          State.NotifyDropperEmitted();
        }

        emittedGem.EmitGem(Coord.Row, Coord.Col);
      }

      return emittedGem;
    }

    /// <summary>
    /// Clears OutgoingGem at once, so the next emit is not held back waiting for the halfway
    /// notification.
    /// </summary>
    public GemElement MCEmit(string gemName = "")
    {
      GemElement gem = Emit(gemName);

      if(gem != null)
      {
        NotifyExited(gem);
      }

      return gem;
    }
  }
}
