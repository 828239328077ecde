/*
 * Task that restarts the match-three game: it applies the player's last game results, restarts
 * with the given pre-game powerups and the stored SkipFinale flag, then marks itself finished
 * within the same call.
 */
using System.Collections.Generic;
using UnityEngine;

using Quavinix.MatchThreeGame;

namespace Quavinix
{
public class RestartMatch3Task : Task
{
    private List<Quavinix.MatchThreeGame.Match3.Color> _pregamePowerups;

    public RestartMatch3Task(string name, List<Quavinix.MatchThreeGame.Match3.Color> powerups)
        : base(name, true, 1f)
    {
        _pregamePowerups = powerups;
    }

    protected override void CustomExecute()
    {
        HugoPlayerDataManager playerData = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        HugoPlayerModel playerModel = playerData.GetPlayerModel();

        Match3Player.ApplyPreviousGameResults(playerModel.lastGameResults);
        Match3Player.RestartGame(_pregamePowerups, playerModel.lastGameResults.SkipFinale);
        MarkAsFinished();
    }
}
}
