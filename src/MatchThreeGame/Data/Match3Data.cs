/*
 * Static store of game-wide match-3 definitions, built once by Initialize from the global model
 * and then read by name or key across the game. Each category of cells, gems, blockers, digs,
 * relics and widgets becomes a dictionary of wrapper objects keyed by name. Gems are built before
 * rules, because RuleData looks its spawned gems up in Gems while it is being constructed. Rules
 * are grouped by pattern, and every pattern starts with a list. CalcCollectionArcZ turns a
 * distance into a clamped arc height using the global settings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public static class Match3Data
    {
        public static string DefaultContainerCellName   = "Container";
        public static string DefaultSolidCellName       = "Solid";
        public static string DefaultEmitterCellName     = "Emitter";
        public static string DefaultConsumerCellName    = "Consumer";
        public static string DefaultImportCellName      = "Import";
        public static string DefaultExportCellName      = "Export";

        public static string DefaultDigName             = "Dig";
        public static string DefaultGemName             = "Red";



        public static Match3GlobalModel Global              { get; private set; }
        public static Dictionary<string, CellData> Cells    { get; private set; }
        public static Dictionary<string, GemData> Gems      { get; private set; }
        public static Dictionary<string, BlockerData> Blockers { get; private set; }
        public static Dictionary<string, DigData> Digs      { get; private set; }
        public static Dictionary<string, RelicData> Relics  { get; private set; }
        public static Dictionary<string, WidgetData> Widgets { get; private set; }
        public static Dictionary<Match3.Color, GemData> GemByColor { get; private set; }
        public static IMatch3Evaluator Evaluator            { get; private set; }

        public static Dictionary<Match3.RulePattern, List<RuleData>> Rules { get; private set; }


        /// <summary>
        /// Must run before anything reads these tables. Dictionary.Add throws on a repeated name,
        /// so each category's names must be unique in the global model.
        /// </summary>
        public static void Initialize(Match3GlobalModel global)
        {
            Global = global;

            Cells = new Dictionary<string, CellData>(Global.Cells.Count);
            for (int i = 0; i < Global.Cells.Count; i++)
            {
                Cells.Add(Global.Cells[i].Name, new CellData(Global.Cells[i]));
            }




            Gems = new Dictionary<string, GemData>(Global.Gems.Count);
            GemByColor = new Dictionary<Match3.Color, GemData>();
            for (int i = 0; i < Global.Gems.Count; i++)
            {
                // Each gem's model gets two GemData objects: one stored by name, and a separate
                // one stored by colour for the first gem of that colour.
                Gems.Add(Global.Gems[i].Name, new GemData(Global.Gems[i]));

                // the name lookup allows multiple variations of a given color (case. purple gem, purple star) but the color lookup will only reference to the first version added
                if( !GemByColor.ContainsKey(Global.Gems[i].Color) )
                    GemByColor.Add(Global.Gems[i].Color, new GemData(Global.Gems[i]));
            }




            Blockers = new Dictionary<string, BlockerData>(Global.Blockers.Count);
            for (int i = 0; i < Global.Blockers.Count; i++)
            {
                Blockers.Add(Global.Blockers[i].Name, new BlockerData(Global.Blockers[i]));
            }


            Digs = new Dictionary<string, DigData>(Global.Digs.Count);
            for (int i = 0; i < Global.Digs.Count; ++i)
            {
                Digs.Add(Global.Digs[i].Name, new DigData(Global.Digs[i]));
            }


            Relics = new Dictionary<string, RelicData>(Global.Relics.Count);
            for (int i = 0; i < Global.Relics.Count; ++i)
            {
                Relics.Add(Global.Relics[i].Name, new RelicData(Global.Relics[i]));
            }


            Widgets = new Dictionary<string, WidgetData>(Global.Widgets.Count);
            for (int i = 0; i < Global.Widgets.Count; ++i)
            {
                Widgets.Add(Global.Widgets[i].Name, new WidgetData(Global.Widgets[i]));
            }


            Rules = new Dictionary<Match3.RulePattern, List<RuleData>>();
            // Every RulePattern value gets a list up front, so the indexer below finds a list for
            // any defined pattern, and patterns with no rules yield an empty list.
            foreach( Match3.RulePattern pattern in Enum.GetValues(typeof(Match3.RulePattern)) )
                Rules.Add(pattern, new List<RuleData>());

            // This must run after Gems is filled, since spawner rules resolve their gem names in
            // Match3Data.Gems.
            for( int i = 0; i < Global.Rules.Count; ++i)
                Rules[Global.Rules[i].Pattern].Add(new RuleData(Global.Rules[i]));



            Evaluator = new Match3Evaluator();
        }

        public static void Uninitialize()
        {

        }


        /// <summary>
        /// Tests colour by exact equality rather than bit overlap. Dictionary enumeration order is
        /// unspecified, so "first" is whichever matching entry the enumeration reaches first.
        /// Returns null when nothing matches.
        /// </summary>
        public static GemData FindFirstGemOfColor(Match3.Color color)
        {
            foreach( var pair in Gems )
            {
                if (pair.Value.Color == color)
                    return pair.Value;
            }
            return null;
        }











        /// <summary>
        /// Scales the distance linearly and then clamps it, applying the minimum before the
        /// maximum. For example, with a per-unit value of 0.5, a minimum of 1 and a maximum of 3, a
        /// distance of 4 gives 2, a distance of 1 gives 1 and a distance of 10 gives 3.
        /// </summary>
        public static float CalcCollectionArcZ(float dist)
        {
            var zVal = dist * Global.PerUnitCollectArcZ;
            zVal = Math.Max(zVal, Global.MinCollectArcZ);
            zVal = Math.Min(zVal, Global.MaxCollectArcZ);
            return zVal;
        }

    }
}
