/*
 * Describes one pooled game-board action and the steps that carry it out. Static factories fill an
 * instance and change the board at once: they mark gems as pending destruction, lock cells, take
 * HP or fatigue in advance, or reserve goal collections. Whatever runs the actions then calls
 * ProcessUnblocked, ProcessSynchronization and ProcessCompleted. These apply the real board
 * change, release the locks taken at creation, notify the HUD or widgets and award points. The
 * factories and processing steps form pairs: a lock or reservation made by a factory is released
 * or settled by a later processing step for the same ActionType. ReturnToPool hands the instance
 * back for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Quavinix.MatchThreeGame {
	/// <summary>
	/// A plain mutable record. An ActionType tells which fields matter, and the Process methods
	/// read only those fields. Instances come from a shared static pool and are reused, so a field
	/// left unset by a factory keeps its last value.
	/// </summary>
	public class ActionElement {
		public enum ActionType {
			// Gem
			RemoveGemCollapse,
			RemoveGemCollectHud,
			RemoveGemCollectConsume,
			RemoveGemCollectOneUp,
			RemoveGemCollectWidget,
			RemoveGemDestroy,
			RemoveGemAnnihilate,
			RainbowRemoveGemDestroy,
			RainbowRemoveGemCollectHud,
			RainbowRemoveGemCollectWidget,
			RainbowTransformBomb,
			GemMatchSpawn,
			GemTransform,
			FinaleTransform,
			ExplodeStandard,
			ExplodeRainbow,

			// Blocker
			Dig,
			BlockerFatigue,
			SpawnBlocker,

			// Widget
			WidgetTrigger,
			WidgetSpawnGem,

			// Cells
			SpawnCoins,
			Merge,
			MergeWithRainbow,

			// Carpet
			SpreadCarpet,
			SwapSpreadCarpet,

			// VISUAL ONLY
			BombBlast,
			VisualBezier,

            // Rainbow
            RainbowSequence,
            RainbowBeam
		}

		/// <summary>
		/// One destination of a rainbow explosion. AddRainbowTarget fills it: Dist and Angle are
		/// measured from the owning action's Row and Col, and EffectRuid is a fresh id for that
		/// target's visual.
		/// </summary>
		public struct RainbowTarget {
			public int Row;
			public int Col;
			public float Dist;
			public float Angle;
			public int EffectRuid;
		}

		/// <summary>
		/// Board coordinates, used as state.Cells[Row, Col] by the Process methods. A widget
		/// trigger stores NO_RUID (-1) here, and no processing step for that type indexes the
		/// board.
		/// </summary>
		public int Row;
		public int Col;
		public ActionType Action;
		public int TargetRuid; // GemElement, WidgetElement, BlockerElement (always having Coord)
		public int TriggerRuid; // GemElement, WidgetElement, BlockerElement (always having Coord)

		/// <summary>
		/// When above zero, ProcessCompleted adds this to the HUD through AwardPoints after the
		/// type-specific work, whatever the type.
		/// </summary>
		public int Points;
		/// <summary>
		/// -1 means no color was collected. The collect factories set it to the gem color they
		/// reserved, so ProcessCompleted can report the same color.
		/// </summary>
		public int CollectedColor = -1;
		public GemElement Gem; 
		public WidgetElement Widget;
		public BlockerElement Blocker;
		public Match3.SpawnVisualEffect SpawnEffect;
		public Match3.DestroyVisualEffect DestroyEffect;
		/// <summary>
		/// Seconds-style delay taken from the caller. Request resets it to 0, so only factories
		/// that assign it get a delay.
		/// </summary>
		public float Delay;
		public float RainbowExplodeDelay;

		/// <summary>
		/// The two source gems of a merge. They are set only by CreateMerge and
		/// CreateMergeWithRainbow and read only by those action types.
		/// </summary>
		public GemElement Merge1;
		public GemElement Merge2;

		/// <summary>
		/// For RemoveGemCollectOneUp this is the number of extra moves given to the HUD when the
		/// action completes.
		/// </summary>
		public int Amount;
		public Match3.Direction Direction;
		public List<RainbowTarget> RainbowTargets;

		/// <summary>
		/// True when a trigger ruid was given. The default parameter value NO_RUID makes it false.
		/// </summary>
		public bool HasTrigger { get { return TriggerRuid != NO_RUID; } }

		public const int NO_RUID = -1;
	    private const int INITIAL_POOL_SIZE = 5;
	    /// <summary>
	    /// Shared by every ActionElement. Request draws from it and ReturnToPool gives back to it.
	    /// An element must not be used after ReturnToPool, since a later Request may hand the same
	    /// object out again.
	    /// </summary>
	    private static SimpleObjectPool<ActionElement> _pool = new SimpleObjectPool<ActionElement>(INITIAL_POOL_SIZE);

		/// <summary>
		/// Every factory gets its instance here. It resets the identity fields, Gem, Widget,
		/// Blocker, CollectedColor and Delay. SpawnEffect, DestroyEffect, Merge1, Merge2, Amount,
		/// Direction and RainbowExplodeDelay are not reset, so a factory must set any of them its
		/// action type reads.
		/// </summary>
		public static ActionElement Request(ActionType   action,
											int   row, 
                                            int   col, 
                                            int   points,
                                            int   ruid,
                                            int   triggerRuid=NO_RUID) 
		{
			var a = _pool.Request();

			a.Row = row;
			a.Col = col;
			a.Points = points;
			a.TargetRuid = ruid;
			a.TriggerRuid = triggerRuid;
			a.Action = action;
            a.Gem = null;
            a.CollectedColor = -1;
			a.Widget = null;
			a.Blocker = null;
			a.Delay = 0;

			return a;
		}

		/// <summary>
		/// Drops the references to board elements and the rainbow target list before pooling, so a
		/// pooled instance does not hold gems, widgets or blockers. Scalar fields are left for
		/// Request and the factories to overwrite.
		/// </summary>
		public void ReturnToPool() {
			Gem = null;
			Widget = null;
			Blocker = null;
			RainbowTargets = null;
			_pool.Return(this);
		}

		/// <summary>
		/// Picks how a gem removed by a match leaves the board, and the first branch that matches
		/// wins. End-of-game annihilates everything. Otherwise a HUD goal for the gem's color comes
		/// before a widget for that color, then a spawn-type match collapses the gem, and any other
		/// gem is annihilated. For example, a gem whose color both the HUD and a widget accept goes
		/// to the HUD. The cell at row and col must hold a gem, since its Color is read.
		/// </summary>
		public static ActionElement CreateRemoveMatchedGem(BoardState 	state,
														   MoveResult 	result,
														   int 			row, 
														   int 			col, 
														   int 			points,
														   int 			triggerRuid=NO_RUID) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			ActionElement action = null;

            if( Match3Player.IsEndOfGameInProcess ){
                action = CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );
			}
			// destroyed for hud color
			else if( state.Hud.IsAcceptingColor( (int)gem.Color ) ) {
				action = CreateRemoveGemCollectHud( state, row, col, points, triggerRuid );

            // destroyed for widget color
			} else if( state.FindWidgetAcceptingColor( (int)gem.Color ) != null ) {
				action = CreateRemoveGemCollectWidget( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );

			// destroyed as part of match spawn
            } else if (result.Type == Match3.MatchType.Spawn) {
                action = CreateRemoveGemCollapse( state, row, col, points, triggerRuid );

			// destroyed for gem match
			} else {
                action = CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );
			}

			return action;
		}

		/// <summary>
		/// Same choice as for matched gems, but with an extra-move gem checked first after the
		/// end-of-game case. The caller's destroyEffect is used for the widget and plain branches,
		/// and the delay is applied to whichever action was picked, including the end-of-game one.
		/// </summary>
		public static ActionElement CreateRemoveBombedGem( BoardState               		state,
														   int 							row, 
														   int 							col, 
														   int 							points,
														   Match3.DestroyVisualEffect 	destroyEffect,
														   float 						delay,
														   int 							triggerRuid=NO_RUID) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			ActionElement action = null;

			if( Match3Player.IsEndOfGameInProcess ){
				action = CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );
			}
			else if( Match3.IsExtraMoveEffect( gem.Data.Effect ) ) {
				action = CreateRemoveGemCollectOneUp( state, row, col, points, triggerRuid );
				// Turns the gem effect into a move count by its distance from ExtraMove1:
				// ExtraMove1 gives 1, and each enum step after it adds one more.
				action.Amount = (int)gem.Data.Effect - (int)Match3.GemEffect.ExtraMove1 + 1;
			}
			// destroyed for hud color
			else if( state.Hud.IsAcceptingColor( (int)gem.Color ) ) {
				action = CreateRemoveGemCollectHud( state, row, col, points, triggerRuid );

			// destroyed for widget color
			} else if (state.FindWidgetAcceptingColor( (int)gem.Color ) != null) {
				action = CreateRemoveGemCollectWidget( state, row, col, points, destroyEffect, triggerRuid );

			// destroyed for gem match
			} else {
				action = CreateRemoveGemAnnihilate( state, row, col, points, destroyEffect, triggerRuid );
			}

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// Rainbow version of the removal choice. The collect logic is written inline rather than
		/// calling the private helpers, so the action types are the Rainbow ones and the visual is
		/// always DestroyVisualEffect.Rainbow. No spawn-match or extra-move branch exists here.
		/// </summary>
		public static ActionElement CreateRainbowDestroyGem(BoardState               		state,
														    int 							row, 
														    int 							col, 
														    int 							points,
														    float 							delay,
                                                            int   							triggerRuid) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			ActionElement action = null;

			if( Match3Player.IsEndOfGameInProcess ){
				action = CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );
			}
			// destroyed for hud color
			else if( state.Hud.IsAcceptingColor( (int)gem.Color ) ) {
				action = InternalCreateRemoveGem(state, 
                                                 ActionType.RainbowRemoveGemCollectHud, 
                                                 row, 
                                                 col, 
                                                 points, 
                                                 Match3.DestroyVisualEffect.Rainbow, 
                                                 triggerRuid);
				// Records and reserves the color now, paired with NotifyColorCollected in
				// ProcessCompleted. This way HUD acceptance checks made before completion already
				// count this gem.
				action.CollectedColor = (int)gem.Color;
				state.Hud.ReserveColorCollected( (int)gem.Color, 1 );

			// destroyed for widget color
			} else if (state.FindWidgetAcceptingColor( (int)gem.Color ) != null ) {
				action = InternalCreateRemoveGem(state, 
                                                 ActionType.RainbowRemoveGemCollectWidget, 
                                                 row, 
                                                 col, 
                                                 points, 
                                                 Match3.DestroyVisualEffect.Rainbow, 
                                                 triggerRuid);
				action.CollectedColor = (int)gem.Color;
				// Looks the widget up again by color and keeps it, so ProcessCompleted notifies
				// the same widget whose reservation was taken here.
				action.Widget = state.FindWidgetAcceptingColor( action.CollectedColor );
				action.Widget.ReserveColorCollected();

			// destroyed for gem match
			} else {
				action = InternalCreateRemoveGem(state, 
                                                 ActionType.RainbowRemoveGemDestroy, 
                                                 row, 
                                                 col, 
                                                 points, 
                                                 Match3.DestroyVisualEffect.Rainbow, 
                                                 triggerRuid);
			}

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// Removes a gem toward a HUD color goal. It records the color and reserves one unit of it
		/// at once. The matching NotifyColorCollected(CollectedColor, 1) happens in
		/// ProcessCompleted.
		/// </summary>
		private static ActionElement CreateRemoveGemCollectHud( BoardState    	state,
															    int 			row, 
														        int 			col, 
														        int 			points,
														        int 			triggerRuid=NO_RUID) 
		{
			var action = InternalCreateRemoveGem( state, 
												  ActionType.RemoveGemCollectHud,
												  row, 
                                                  col, 
                                                  points,
												  Match3.DestroyVisualEffect.Match,
                                                  triggerRuid);

			var color = action.Gem.Color;

			action.CollectedColor = (int)color;
			state.Hud.ReserveColorCollected( action.CollectedColor, 1 );

			return action;
		}

		/// <summary>
		/// Type-only wrapper. The callers set Amount afterwards, since it depends on the gem's
		/// effect.
		/// </summary>
		private static ActionElement CreateRemoveGemCollectOneUp( BoardState    state,
															     int 			row, 
														         int 			col, 
														         int 			points,
														         int 			triggerRuid=NO_RUID) 
		{
			return InternalCreateRemoveGem( state, 
										   ActionType.RemoveGemCollectOneUp,
										   row, 
                                           col, 
                                           points,
										   Match3.DestroyVisualEffect.Match,
                                           triggerRuid);			
		}



		/// <summary>
		/// Removal for a consumed gem, with no trigger. End-of-game turns it into a plain
		/// annihilation. Otherwise it reserves the gem's color on the HUD like the HUD-collect
		/// path, with no check that the HUD accepts that color.
		/// </summary>
		public static ActionElement CreateRemoveGemConsume( BoardState    state,
                                                           int           row, 
                                                           int           col, 
                                                           int           points ) 
		{
			if( Match3Player.IsEndOfGameInProcess ){
				return CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, NO_RUID);
			}

			var action = InternalCreateRemoveGem( state, 
												  ActionType.RemoveGemCollectConsume,
												  row, 
                                                  col, 
                                                  points,
												  Match3.DestroyVisualEffect.Match,
                                                  NO_RUID);

			var color = action.Gem.Color;

			action.CollectedColor = (int)color;
			state.Hud.ReserveColorCollected( action.CollectedColor, 1 );

			return action;
		}


		/// <summary>
		/// Callers only reach this after FindWidgetAcceptingColor returned non-null for the gem's
		/// color, which the unguarded ReserveColorCollected call below relies on.
		/// </summary>
		private static ActionElement CreateRemoveGemCollectWidget( BoardState    			state,
																   int 						row, 
															       int 						col, 
															       int 						points,
															       Match3.DestroyVisualEffect  destroyEffect,
															       int 						triggerRuid) 
		{
			var action = InternalCreateRemoveGem( state, 
												  ActionType.RemoveGemCollectWidget,
												  row, 
                                                  col, 
                                                  points,
												  destroyEffect,
                                                  triggerRuid);

			var color = action.Gem.Color;

			action.CollectedColor = (int)color;
			action.Widget = state.FindWidgetAcceptingColor( action.CollectedColor );
			action.Widget.ReserveColorCollected();

			return action;
		}

		private static ActionElement CreateRemoveGemCollapse( BoardState    state,
														      int 			row, 
														      int 			col, 
														      int 			points,
														      int 			triggerRuid=NO_RUID) 
		{
			return InternalCreateRemoveGem( state, 
										   ActionType.RemoveGemCollapse,
										   row, 
                                           col, 
                                           points,
										   Match3.DestroyVisualEffect.Match,
                                           triggerRuid);			
		}

		/// <summary>
		/// Public removal choice for gems destroyed by other effects. It uses the same order as
		/// CreateRemoveBombedGem minus the end-of-game check. The widget and plain branches always
		/// use DestroyVisualEffect.Match, so the destroyEffect parameter is not passed on.
		/// </summary>
		public static ActionElement CreateRemoveGemDestroy( BoardState              state,
														   int 						row, 
													       int 						col, 
													       int 						points,
														   Match3.DestroyVisualEffect 	destroyEffect,
                                                           int   						triggerRuid = NO_RUID) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			ActionElement action = null;

			// destroyed as part of One Up widget
			if( Match3.IsExtraMoveEffect( gem.Data.Effect ) ) {
				action = CreateRemoveGemCollectOneUp( state, row, col, points, triggerRuid );
				action.Amount = (int)gem.Data.Effect - (int)Match3.GemEffect.ExtraMove1 + 1;
			}
			// destroyed for hud color
			else if( state.Hud.IsAcceptingColor( (int)gem.Color ) ) {
				action = CreateRemoveGemCollectHud( state, row, col, points, triggerRuid );

			// destroyed for widget color
			} else if (state.FindWidgetAcceptingColor( (int)gem.Color ) != null) {
				action = CreateRemoveGemCollectWidget( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );

			// destroyed for gem match
			} else {
				action = CreateRemoveGemAnnihilate( state, row, col, points, Match3.DestroyVisualEffect.Match, triggerRuid );
			}

			return action;
		}

		/// <summary>
		/// Plain removal with no collection. It is also the fallback every removal chooser uses at
		/// end of game.
		/// </summary>
		public static ActionElement CreateRemoveGemAnnihilate( BoardState                  state,
                                                              int                         row, 
                                                              int                         col, 
                                                              int                         points,
                                                              Match3.DestroyVisualEffect  destroyEffect,
                                                              int                   		triggerRuid=NO_RUID) 
		{
			return InternalCreateRemoveGem( state, 
										   ActionType.RemoveGemAnnihilate,
										   row, 
                                           col, 
                                           points,
                                           destroyEffect,
                                           triggerRuid);			
		}

		/// <summary>
		/// Common core of every gem removal. The action's target is the existing gem's Ruid. The
		/// gem is marked pending destruction and the cell is locked for matching right away, so
		/// board logic running before the action plays treats the gem as already going. The lock is
		/// released in ProcessUnblocked for the RemoveGem and Rainbow types, and in
		/// ProcessSynchronization for the two Explode types.
		/// </summary>
		protected static ActionElement InternalCreateRemoveGem( BoardState    	    state,
                                                               ActionType   		type,
                                                               int 					row, 
                                                               int 					col, 
                                                               int 					points,
															   Match3.DestroyVisualEffect  	destroyEffect,
                                                               int  				triggerRuid ) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			var  action = Request(type, row, col, points, gem.Ruid, triggerRuid);

			gem.MarkAsPendingDestruction();

			action.Gem = gem;
			action.DestroyEffect = destroyEffect;

			cell.LockForMatching();

			return action;
		}



		/// <summary>
		/// Creates the special gem made by a match at result.SpawnPoint. The new gem is the target
		/// and the gem currently in that cell is recorded as the trigger. The cell stays locked for
		/// spawning until ProcessCompleted places the new gem.
		/// </summary>
		public static ActionElement CreateMatchSpawn( BoardState    state,
                                                     MoveResult 	result ) 
        {
			int row = result.SpawnPoint.Row;
			int col = result.SpawnPoint.Col;

			var cell = state.Cells[row, col];
			var gem1 = cell.Gem;			
			// The new gem is built here but only placed on the board by Gem.SpawnGem when the
			// action completes.
			var gem2 = new GemElement( state, result.SpawnName);

			gem2.SetCoord( row, col );

			var action = Request(ActionType.GemMatchSpawn, row, col, 0, gem2.Ruid, gem1.Ruid);

			action.Gem = gem2;
			action.SpawnEffect = Match3.SpawnVisualEffect.Match;

			state.Cells[row,col].LockForSpawning();

			return action;
        }

		/// <summary>
		/// Replaces the gem in a cell with a newly named gem. The cell is locked for both matching
		/// and spawning. ProcessUnblocked removes the old gem and releases the matching lock, and
		/// ProcessCompleted spawns the new gem and releases the spawning lock.
		/// </summary>
		public static ActionElement CreateGemTransform( BoardState    		state,
													   string    			transformGemName,
													   int 					row, 
                                                       int 					col, 
													   Match3.DestroyVisualEffect  	destroyEffect,
													   Match3.SpawnVisualEffect  	spawnEffect,
													   int  				triggerRuid = NO_RUID) 
		{
			var cell = state.Cells[row, col];
			var newgem = new GemElement(state, transformGemName);

			newgem.SetCoord( row, col );

			var action = Request(ActionType.GemTransform, row, col, 0, newgem.Ruid, triggerRuid);

			action.Gem = newgem;
			action.DestroyEffect = destroyEffect;
			action.SpawnEffect = spawnEffect;

			cell.Gem.MarkAsPendingDestruction();

			state.Cells[row,col].LockForMatching();
			state.Cells[row,col].LockForSpawning();

			return action;
		}

		/// <summary>
		/// Same replacement as CreateGemTransform but with fixed Match/Pregame visuals, a delay and
		/// no trigger. On completion the new gem is queued for dynamic checks only when it is a
		/// basic color.
		/// </summary>
		public static ActionElement CreateFinaleTransform( BoardState    		state,
														  string    			transformGemName,
                                                          int 					row, 
                                                          int 					col, 
                                                          float 				delay)
        {
			var cell = state.Cells[row, col];
			var newgem = new GemElement(state, transformGemName);

			newgem.SetCoord( row, col );

			var action = Request(ActionType.FinaleTransform, row, col, 0, newgem.Ruid, NO_RUID);

			action.Gem = newgem;
			action.DestroyEffect = Match3.DestroyVisualEffect.Match;
			action.SpawnEffect = Match3.SpawnVisualEffect.Pregame;
			action.Delay = delay;

			cell.Gem.MarkAsPendingDestruction();

			state.Cells[row,col].LockForMatching();
			state.Cells[row,col].LockForSpawning();

			return action;
		}

		/// <summary>
		/// Removes a gem as part of an explosion, using the Bomb visual and a delay. Unlike the
		/// RemoveGem types, its matching lock is released in ProcessSynchronization, not in
		/// ProcessUnblocked.
		/// </summary>
		public static ActionElement CreateExplodeStandard( BoardState    state,
														  int 			row, 
										                  int 			col, 
										                  int 			points,
										                  float         delay,
										                  int 			triggerRuid = NO_RUID) 
		{
			var action = InternalCreateRemoveGem( state, 
				ActionType.ExplodeStandard,
				row, 
                col, 
                points,
				Match3.DestroyVisualEffect.Bomb,
                triggerRuid);

			action.Delay = delay;

			return action;
		}

		public static ActionElement CreateExplodeRainbow( BoardState    state,
														 int 			row, 
										                 int 			col, 
										                 int 			points,
										                 float         delay,
										                 int 			triggerRuid = NO_RUID) 
		{
			var action = InternalCreateRemoveGem( state, 
				ActionType.ExplodeRainbow,
				row, 
                col, 
                points,
				Match3.DestroyVisualEffect.Bomb,
                triggerRuid);

			action.Delay = delay;
			// Repeats the assignment already made by InternalCreateRemoveGem, then starts an empty
			// target list for AddRainbowTarget to fill.
			action.Gem = state.Cells[row,col].Gem;
			action.RainbowTargets = new List<RainbowTarget>();

			return action;
		}

		/// <summary>
		/// Takes one HP from the dig at once through PendingHP, so later planning sees the reduced
		/// value. The real Dig() runs in ProcessUnblocked. The dig is not a board element, so the
		/// target ruid is a fresh id.
		/// </summary>
		public static ActionElement CreateDig( BoardState    state,
                                              int           row, 
                                              int           col, 
                                              float         delay,
											  int 			triggerRuid) 
		{
			var dig = state.Digs[row, col];

			dig.PendingHP--;

			var action = Request(ActionType.Dig, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// Fatigue caused directly by a match: no delay and no trigger.
		/// </summary>
		public static ActionElement CreateFatigueBlockerViaMatch( BoardState    state,
																 BlockerElement blocker,
                                                                 int           row, 
																 int           col) 
		{
			return CreateFatigueBlocker(state, blocker, row, col, 0, NO_RUID);
		}

		/// <summary>
		/// Applies pending fatigue to the blocker now and locks the cell for fatigue.
		/// ProcessUnblocked then applies the real fatigue and releases the lock. The cell is
		/// reached through state, while the blocker is given by the caller.
		/// </summary>
		public static ActionElement CreateFatigueBlocker( BoardState    state,
														 BlockerElement blocker,
                                                         int           row, 
                                                         int           col, 
														 float         delay,
														 int 		triggerRuid) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;
			var action = Request(ActionType.BlockerFatigue, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			action.Blocker = blocker;
			action.Delay = delay;

			blocker.ApplyPendingFatigue();

			cell.LockForFatigue();

			return action;
		}

		/// <summary>
		/// Records a blocker spawn as pending and locks the cell for fatigue. The BlockerElement to
		/// spawn is given by the caller and stored on the action.
		/// </summary>
		public static ActionElement CreateSpawnBlocker( BoardState    state,
													 BlockerElement blocker,
													 int           row, 
													 int           col, 
													 int 		triggerRuid) 
		{
			var cell = state.Cells[row, col];
			var action = Request(ActionType.SpawnBlocker, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			action.Blocker = blocker;

			blocker.ApplyPendingSpawn();

			var gem = cell.Gem;

            cell.LockForFatigue();

			return action;
		}

		/// <summary>
		/// Row and Col receive NO_RUID (-1) because a widget trigger has no single cell. The
		/// widget's points are put into Points, so ProcessCompleted awards them.
		/// </summary>
		public static ActionElement CreateWidgetTrigger(BoardState state,
                                                        WidgetElement widget ) 
		{
			var action = Request(ActionType.WidgetTrigger,
		                                ActionElement.NO_RUID, 
		                                ActionElement.NO_RUID, 
                                        widget.InstanceData.Points,
                                        widget.Ruid);

			action.Widget = widget;

			return action;
		}

		/// <summary>
		/// Replaces the gem in a cell with a gem spawned by a widget. It is handled like
		/// FinaleTransform: Match/Pregame visuals, locks for matching and spawning, and a
		/// dynamic-check candidate only for a basic color.
		/// </summary>
		public static ActionElement CreateWidgetSpawnGem(BoardState state,
                                                        string transformGemName,
														int  row,
														int col,
														float delay,
														WidgetElement widget,
														int  triggerRuid ) 
		{
			var cell = state.Cells[row, col];
			var newgem = new GemElement(state, transformGemName);

			newgem.SetCoord( row, col );

			var action = Request(ActionType.WidgetSpawnGem, row, col, 0, newgem.Ruid, triggerRuid);

			action.Gem = newgem;
			action.DestroyEffect = Match3.DestroyVisualEffect.Match;
			action.SpawnEffect = Match3.SpawnVisualEffect.Pregame;
			action.Delay = delay;
			action.Widget = widget;

			cell.Gem.MarkAsPendingDestruction();

			state.Cells[row,col].LockForMatching();
			state.Cells[row,col].LockForSpawning();

			return action;
		}

		/// <summary>
		/// Only records the position and trigger, with a fresh id as target. None of the Process
		/// methods changes state for this type.
		/// </summary>
		public static ActionElement CreateSpawnCoins( BoardState    state,
													 int           row, 
                                                     int           col, 
													 int 		triggerRuid) 
		{
			var action = Request(ActionType.SpawnCoins, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			return action;
		}

		/// <summary>
		/// Merges the two gems at result.Targets[0] and [1] into a new gem at result.SpawnPoint.
		/// Points come from the new gem's data and are awarded on completion. result.Targets must
		/// hold at least two entries whose cells have gems.
		/// </summary>
		public static ActionElement CreateMerge( BoardState state,
												MoveResult result ) 
		{
			int row = result.SpawnPoint.Row;
			int col = result.SpawnPoint.Col;

			var gem = new GemElement( state, result.SpawnName);

			gem.SetCoord( row, col );

			var action = Request(ActionType.Merge, row, col, gem.Data.Points, gem.Ruid, NO_RUID);

			action.Gem = gem;
			action.Merge1 = state.Cells[result.Targets[0].Row,result.Targets[0].Col].Gem;
			action.Merge2 = state.Cells[result.Targets[1].Row,result.Targets[1].Col].Gem;

			action.Merge1.MarkAsPendingDestruction();
			action.Merge2.MarkAsPendingDestruction();

			// Locks are taken at the source gems' own cells, which may differ from the spawn point
			// stored in Row and Col. The processing steps therefore release them through
			// Merge1.Cell and Merge2.Cell.
			state.Cells[action.Merge1.Row,action.Merge1.Col].LockForMatching();
			state.Cells[action.Merge2.Row,action.Merge2.Col].LockForMatching();

			return action;
		}


		/// <summary>
		/// Same setup as CreateMerge, but ProcessUnblocked only destroys the sources. The unlocks
		/// and the switch to the Dynamic phase wait for ProcessSynchronization.
		/// </summary>
		public static ActionElement CreateMergeWithRainbow( BoardState state,
														  MoveResult result ) 
		{
			int row = result.SpawnPoint.Row;
			int col = result.SpawnPoint.Col;

			var gem = new GemElement( state, result.SpawnName);

			gem.SetCoord( row, col );

			var action = Request(ActionType.MergeWithRainbow, row, col, gem.Data.Points, gem.Ruid, NO_RUID);

			action.Gem = gem;
			action.Merge1 = state.Cells[result.Targets[0].Row,result.Targets[0].Col].Gem;
			action.Merge2 = state.Cells[result.Targets[1].Row,result.Targets[1].Col].Gem;

			action.Merge1.MarkAsPendingDestruction();
			action.Merge2.MarkAsPendingDestruction();

			state.Cells[action.Merge1.Row,action.Merge1.Col].LockForMatching();
			state.Cells[action.Merge2.Row,action.Merge2.Col].LockForMatching();

			return action;
		}

		/// <summary>
		/// Turns the gem under a rainbow effect into a bomb. RainbowLinear picks horizontal or
		/// vertical with even odds through UnityEngine's Random, and RainbowRadial gives a radial
		/// bomb. The new gem is itself marked pending destruction right after creation. The cell's
		/// spawning lock is released in ProcessSynchronization.
		/// </summary>
		public static ActionElement CreateRainbowTransformBomb( BoardState    state,
														       int      row, 
                                                               int      col,
															   Match3.GemEffect effect,
															   int  		triggerRuid) 
		{
			var cell = state.Cells[row, col];
			var gem = cell.Gem;

			gem.MarkAsPendingDestruction();
			state.Cells[row,col].LockForSpawning();

			GemElement newGem = null;

			switch(effect) {
			case Match3.GemEffect.RainbowLinear:
				if (Random.Range(0f,1f) > 0.5f) {
					newGem = new GemElement(state, "HorzBomb");
				} else {
					newGem = new GemElement(state, "VertBomb");
				}
				break;
			case Match3.GemEffect.RainbowRadial:
				newGem = new GemElement(state, "RadialBomb");
				break;
			}
			newGem.SetCoord( row, col );
			var action = Request(ActionType.RainbowTransformBomb, row, col, newGem.Data.Points, newGem.Ruid, triggerRuid);

			action.Gem = newGem;
			action.Gem.MarkAsPendingDestruction();

			return action;
		}

		/// <summary>
		/// Marks the carpet as pending covered at once. The carpet is only covered, and the HUD
		/// carpet goal counted, in ProcessCompleted.
		/// </summary>
		public static ActionElement CreateSpreadCarpet( BoardState    state,
														int           row, 
                                                        int           col,
														float         delay,
														int  		triggerRuid) 
		{
			var carpet = state.Carpets[row, col];

			carpet.PendingCovered = true;

			var action = Request(ActionType.SpreadCarpet, row, col, 0, BoardElement.GetNextRuid(), triggerRuid );

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// Carpet spread caused by a swap. It has no delay and no trigger and stores the swap
		/// direction. Completion is handled exactly like SpreadCarpet.
		/// </summary>
		public static ActionElement CreateSwapSpreadCarpet( BoardState    state,
		                                                   int           row, 
		                                                   int           col,
		                                                   Match3.Direction direction ) 
		{
			var carpet = state.Carpets[row, col];

			carpet.PendingCovered = true;

			var action = Request(ActionType.SwapSpreadCarpet, row, col, 0, BoardElement.GetNextRuid(), NO_RUID);

			action.Direction = direction;

			return action;
		}




		/// <summary>
		/// Visual blast that still locks its cell for matching while it plays. ProcessCompleted
		/// releases the lock.
		/// </summary>
		public static ActionElement CreateBombBlast( BoardState state,
                                                    int           row,
                                                    int           col,
                                                    float         delay,
													int 		  triggerRuid) 
		{
			var action = Request(ActionType.BombBlast, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			action.Delay = delay;

			state.Cells[row, col].LockForMatching();

			return action;
		}

		/// <summary>
		/// Visual-only entry with a fresh id as target. No Process method changes state for it.
		/// </summary>
		public static ActionElement CreateVisualBezier( BoardState     state,
                                                       int            row,
                                                       int            col,
                                                       float          delay = 0,
													   int 		  	  triggerRuid = NO_RUID)
		{
			var action = Request(ActionType.VisualBezier, row, col, 0, BoardElement.GetNextRuid(), triggerRuid);

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// The bomb's ruid is stored as the trigger, so HasTrigger is true whenever a ruid other
		/// than -1 is given.
		/// </summary>
		public static ActionElement CreateRainbowSequence(BoardState state,
                                                         int           row,
                                                         int           col,
                                                         float         delay,
                                                         int           bombRuid ) 
        {
			var action = Request(ActionType.RainbowSequence, row, col, 0, BoardElement.GetNextRuid(), bombRuid);

			action.Delay = delay;

			return action;
		}

		/// <summary>
		/// Uses the given effect ruid as TargetRuid with no trigger, a zero delay and no points.
		/// </summary>
		public static ActionElement CreateRainbowBeam(BoardState state,
			int           row,
			int           col,
			int           effectRuid ) 
		{
			return Request(ActionType.RainbowBeam, row, col, 0, effectRuid);
		}

		/// <summary>
		/// Adds a target and returns the fresh id made for its effect. The angle comes from acos of
		/// the x part over the length, giving 0 to 180 degrees, and is mirrored to 360 minus that
		/// when the target row is greater than the action's row. For example, the same row one
		/// column right gives 0, row-1 in the same column gives 90, and row+1 in the same column
		/// gives 270.
		/// </summary>
		public int AddRainbowTarget( int row, int col )
		{
			if( RainbowTargets == null ) {
				RainbowTargets = new List<RainbowTarget>();
			}

			var target = new RainbowTarget();

			target.Row = row;
			target.Col = col;

			target.EffectRuid = BoardElement.GetNextRuid();

			// x is the column offset and y the row offset from this action's own cell, so Row and
			// Col must be set before targets are added.
			var diff = new Vector2(col - Col, row - Row);

			target.Dist = diff.magnitude;

			double a = System.Math.Acos(diff.x / System.Math.Sqrt(diff.x*diff.x+diff.y*diff.y))  * 180 / System.Math.PI;

			if( diff.y > 0 ) {
				a = 360 - a;
			}

			target.Angle = (float)a;

			RainbowTargets.Add( target );

			return target.EffectRuid;
		}


		/////////////////////////////////////////////////////////
		// methods

		private void ProcessDestruction(BoardState state) {
			// Notifies the cell about whatever gem it holds now, read from the board at Row and
			// Col, not about the Gem field of this action.
			var cell = state.Cells[Row, Col];
			var gem = cell.Gem;

			cell.NotifyDestroyed( gem );
		}

		/// <summary>
		/// First processing step, for when the action may start changing the board. Gem removals
		/// destroy the gem and release the matching lock taken by InternalCreateRemoveGem.
		/// Explosions only destroy here and unlock later in ProcessSynchronization. Transforms
		/// destroy the old gem while the new one waits for ProcessCompleted.
		/// </summary>
		public void ProcessUnblocked(BoardState state) {

			switch(Action) {

			case ActionType.RainbowRemoveGemDestroy:
			case ActionType.RainbowRemoveGemCollectHud:
			case ActionType.RainbowRemoveGemCollectWidget:
			case ActionType.RemoveGemCollapse:
			case ActionType.RemoveGemCollectHud:
			case ActionType.RemoveGemCollectConsume:
			case ActionType.RemoveGemCollectOneUp:
			case ActionType.RemoveGemCollectWidget:
			case ActionType.RemoveGemDestroy:
			case ActionType.RemoveGemAnnihilate:
				ProcessDestruction(state);
				state.Cells[Row, Col].UnlockForMatching();
				break;

			case ActionType.ExplodeStandard:
			case ActionType.ExplodeRainbow:
				ProcessDestruction(state);
				break;

			case ActionType.GemMatchSpawn:
				break;

			// Only the old gem is destroyed here. The spawning lock taken by the factory is
			// released in ProcessSynchronization.
			case ActionType.RainbowTransformBomb:	
				{
					var cell = state.Cells[Row, Col];
					cell.NotifyDestroyed( cell.Gem );
				}
				break;

			case ActionType.GemTransform:
			case ActionType.FinaleTransform:
			case ActionType.WidgetSpawnGem:
				{
					var cell = state.Cells[Row, Col];
					var gem = cell.Gem;

					cell.NotifyDestroyed( gem );
					cell.UnlockForMatching();
				}
				break;

			case ActionType.SpawnBlocker:
				break;

			case ActionType.Dig:
				state.Digs[Row, Col].Dig();
				break;

			case ActionType.BlockerFatigue:
				{
					var cell = state.Cells[Row, Col];

					// Turns the pending fatigue applied by the factory into real fatigue, then
					// releases the fatigue lock the factory took.
					Blocker.ApplyFatigue();
					cell.UnlockForFatigue();
				}
				break;

			case ActionType.WidgetTrigger:
				break;

			// Destroys both source gems at their own cells, releases their locks and sets the
			// board back to the Dynamic phase in one step.
			case ActionType.Merge:
				{
					Merge1.Cell.NotifyDestroyed( Merge1 );
					Merge2.Cell.NotifyDestroyed( Merge2 );

					Merge1.Cell.UnlockForMatching();
					Merge2.Cell.UnlockForMatching();

                    state.SetPhase(BoardState.StatePhase.Dynamic);
	  			}
				break;


			case ActionType.MergeWithRainbow:
				{
					Merge1.Cell.NotifyDestroyed( Merge1 );
					Merge2.Cell.NotifyDestroyed( Merge2 );
				}
				break;

			case ActionType.SpawnCoins:
				break;

			case ActionType.SpreadCarpet:
			case ActionType.SwapSpreadCarpet:
				// board position only gets covered on completion
				break;

			case ActionType.BombBlast:
				break;

			case ActionType.VisualBezier:
				break;

			case ActionType.RainbowSequence:
				break;

			case ActionType.RainbowBeam:
				break;
			}
		}

		/// <summary>
		/// Middle step for the types that hold a lock past the unblocked step. It releases the
		/// explosion cell's matching lock, the rainbow merge's source locks with the phase change,
		/// and the rainbow bomb cell's spawning lock. Other types do nothing here.
		/// </summary>
		public void ProcessSynchronization(BoardState state) {
			switch(Action) {
			case ActionType.ExplodeStandard:
			case ActionType.ExplodeRainbow:
				state.Cells[Row, Col].UnlockForMatching ();
				break;

			case ActionType.MergeWithRainbow:
				Merge1.Cell.UnlockForMatching();
				Merge2.Cell.UnlockForMatching();
				state.SetPhase(BoardState.StatePhase.Dynamic);
				break;

			case ActionType.RainbowTransformBomb:
				state.Cells[Row, Col].UnlockForSpawning ();
				break;
			}
		}

		/// <summary>
		/// Final step. It settles reservations made at creation, spawns gems built by factories,
		/// covers carpets, and for most removal types sets the board to the Dynamic phase. Points
		/// are awarded after the switch for any type with Points above zero.
		/// </summary>
		public void ProcessCompleted(BoardState state) {

			switch(Action) {
			case ActionType.RemoveGemCollapse:
			case ActionType.RemoveGemAnnihilate:
			case ActionType.ExplodeStandard:
				state.SetPhase(BoardState.StatePhase.Dynamic);
				break;
			case ActionType.RemoveGemCollectHud:
			case ActionType.RemoveGemCollectConsume:
			case ActionType.RainbowRemoveGemCollectHud:
				// Settles the single unit reserved by the factory for CollectedColor.
				state.Hud.NotifyColorCollected( CollectedColor, 1 );
				state.SetPhase(BoardState.StatePhase.Dynamic);
				break;
			// No phase change here, unlike the other removal types.
			case ActionType.RemoveGemCollectOneUp:
				state.Hud.NotifyExtraMovesCollected( Amount );
				break;
			case ActionType.RemoveGemCollectWidget:
			case ActionType.RainbowRemoveGemCollectWidget:
				Widget.NotifyColorCollected();
				state.SetPhase(BoardState.StatePhase.Dynamic);
				break;
			case ActionType.RemoveGemDestroy:
				// Reports the color only when one was recorded. Otherwise CollectedColor is the -1
				// from Request and nothing is collected.
				if( CollectedColor != -1 ) {
					state.Hud.NotifyColorCollected( CollectedColor, 1 );
				}
				state.SetPhase(BoardState.StatePhase.Dynamic);
				break;

			case ActionType.SpreadCarpet:
			case ActionType.SwapSpreadCarpet:
				state.Carpets[Row, Col].Cover();
				state.Hud.NotifyCollected(Match3.GoalType.Carpet, 1);
				break;

			case ActionType.BombBlast:
				state.Cells[Row, Col].UnlockForMatching();
				break;

			case ActionType.GemMatchSpawn:
			case ActionType.GemTransform:
				// Places the gem built at creation, releases the spawning lock and queues the gem
				// for the board's dynamic check, which may then match it.
				Gem.SpawnGem( Row, Col );
				state.Cells[Row, Col].UnlockForSpawning();
                state.DynamicChecker.AddCandidate( Gem );
				break;

			case ActionType.FinaleTransform:
			case ActionType.WidgetSpawnGem:
				Gem.SpawnGem( Row, Col );
				state.Cells[Row, Col].UnlockForSpawning();
				// Only basic-color gems are queued for the dynamic check. Other gems are placed
				// without being checked.
				if (Gem.Data.IsBasicColor) {
                    state.DynamicChecker.AddCandidate( Gem );
				}
				break;

			}

			// Runs for every action type after the switch, so for example a Merge whose new gem
			// data gives 50 points awards 50 here.
			if (Points > 0) {
				state.Hud.AwardPoints( Points );
			}
		}

		public override string ToString ()
		{
			// Shows the type, then the cell as C[row,col], then target and trigger ruids as
			// R[target,trigger]. A widget trigger prints C[-1,-1].
			return string.Format ("ActionElement({0}) C[{1},{2}] R[{3},{4}]", 
				Action, Row, Col, TargetRuid, TriggerRuid);
		}
		
	}
}
