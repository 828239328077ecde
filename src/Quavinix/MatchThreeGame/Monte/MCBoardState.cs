/*
 * Extends the shared board state for Monte Carlo play with three additions: an optional scripted
 * gem list, an index of dropper gems keyed by Ruid, and relic tracking that reports each uncovered
 * relic to the HUD once. The constructor lets the base build the board, then indexes the droppers
 * and subscribes to relic events. CopyData rebuilds the dropper index against this state's own
 * cells, and CustomDispose removes any relic subscriptions still held. logBoard prints the grid as
 * a tab-separated table to a Logger handle.
 */
namespace Quavinix.MatchThreeGame.Monte {

	using System.Collections.Generic;
	using System.Linq;
	using static Quavinix.MatchThreeGame.Match3;
    using System;

    public class MCBoardState : BoardState {

        public GemList GemList { get; private set;}

		// public constructor
		public MCBoardState(BoardModel board, Difficulty difficulty, GemList gemList,
			int relicSet = -1)
			: base(board, difficulty, relicSet) {

            GemList=gemList;

            // Must be created before findDroppers runs, because that method clears and fills it
            // and the field has no initializer.
            DroppersByRuid = new Dictionary<int, GemElement>();
            findDroppers();
            subscribeToUncoveredEvents();
		}


        public Dictionary<int, GemElement> DroppersByRuid;

        // initialize data
		private void findDroppers() {

			// Resetting the count and the dictionary first keeps a repeated scan from counting a
			// dropper twice.
			ActiveDropperCount = 0;
            DroppersByRuid.Clear();

			for (int i = 0; i < Rows; ++i) {
				for (int j = 0; j < Columns; ++j) {
					GemElement gem = Cells[i, j].Gem;
					if (gem != null && gem.Color == Color.Dropper) {
						// Dictionary.Add throws if two droppers share a Ruid.
						DroppersByRuid.Add(gem.Ruid, gem);
						ActiveDropperCount++;
					}
				}
			}
		}

        // subscribe to delegate
        public void subscribeToUncoveredEvents()
        {
            // Boards without relics leave Relics null, so there is nothing to subscribe to.
            if (Relics == null) return;

            foreach (var relic in Relics)
            {
                relic.UncoveredEvent += notifyHudRelicUncovered;
            }
        }

        // lock both cells in each swap

        public void LockForSwapping(ValidMove move)
		{
			Cells[move.First.Row, move.First.Col].LockForSwapping();
			Cells[move.Second.Row, move.Second.Col].LockForSwapping();
		}

		// unlock both cells in each swap
		public void UnlockForSwapping(ValidMove move)
		{
			Cells[move.First.Row, move.First.Col].UnlockForSwapping();
			Cells[move.Second.Row, move.Second.Col].UnlockForSwapping();
		}

        // notify relic has been collected
        public void notifyHudRelicUncovered(RelicElement relic)
        {
            // The handler unhooks itself first, so each relic adds exactly one to the
            // CollectRelics goal.
            relic.UncoveredEvent -= notifyHudRelicUncovered;
            Hud.NotifyCollected(GoalType.CollectRelics, 1);
        }

		// copy over data from another state
		public void CopyData(MCBoardState that) {

			// The base copy runs first so the lookups below read gems from this state's updated
			// cells: for each position where the other state holds a dropper, the gem is taken
			// from this state's cell rather than from the other state's objects.
			base.CopyData(that);

			// only need to do droppers

			// update the ptrs
			DroppersByRuid.Clear();
			foreach (var ruid_gem in that.DroppersByRuid) {
				GemElement gem = Cells[ruid_gem.Value.Row, ruid_gem.Value.Col].Gem;
				DroppersByRuid.Add(ruid_gem.Key, gem);
			} 

		}

        protected override void CustomDispose()
        {
            base.CustomDispose();

            if (Model.ContainsRelics)
            {
                foreach (var relic in Relics)
                {
                    // Only relics whose event still has subscribers are unhooked.
                    if (!relic.UncoveredEventIsNull())
                    {
                        relic.UncoveredEvent -= notifyHudRelicUncovered;
                    }
                }
            }
        }

        public void logBoard(string title = "", int logFileHandle = -2) {

            if (title != string.Empty) {
                Logger.Inst.Write(title + '\n', logFileHandle);
            }

            Logger.Inst.Write("\t", logFileHandle);
            for (int j = 0; j < Columns; ++j) {
                Logger.Inst.Write(j + ":\t", logFileHandle);
            }
            Logger.Inst.Write("\n", logFileHandle);

            for (int i = 0; i < Rows; ++i) {

                Logger.Inst.Write(i + ":\t", logFileHandle);

                for (int j = 0; j < Columns; ++j) {

                    // Cells that cannot hold a gem print the first letter of their cell type
                    // followed by X.
                    if (Cells[i, j].CellType != CellType.Container) {
                        string s = Cells[i, j].CellType + string.Empty;
                        Logger.Inst.Write(s.Substring(0, 1) + "X" + '\t', logFileHandle);
                        continue;
                    }

                        
                    var gem = Cells[i, j].Gem;
                    // Each container prints the first two characters of the gem name, or XX when
                    // empty. The name is upper-cased for colors ordered after Purple, and the ice
                    // hit points are appended when the gem is iced, so a gem under ice with 2 hit
                    // points shows its two letters followed by 2.
                    string name = gem == null ? "XX" : gem.Name;
                    string icevalue = string.Empty;
                    if (gem != null) {
                        if (gem.Color > Match3.Color.Purple) { // bitshift of 5
                            name = name.ToUpper();
                        }

                        if (gem.Ice != null) {
                            icevalue = gem.Ice.HitPoints.ToString();
                        }
                    }

                    Logger.Inst.Write(name.Substring(0, 2) + icevalue + '\t', logFileHandle);
                }

                Logger.Inst.Write("\n", logFileHandle);

            }

            Logger.Inst.Write("\n\n", logFileHandle);

        }

        // if user has specified a gem list, return next gem color.  Otherwise, return empty string

        public string PeekNextGem()
        {
            // Without a gem list this returns an empty string, and IncrGem below does nothing.
            return GemList == null ? string.Empty : GemList.peekNextGem();
        }


        public void IncrGem() {
            if (GemList != null) {
                GemList.IncrGem();    
            }
        }

        public void RemoveDropperRuid(int ruid)
        {
            DroppersByRuid.Remove(ruid);
        }

        public void AddDropperRuid(int ruid, GemElement gem)
        {
            DroppersByRuid.Add(ruid, gem);
        }

    }

}
