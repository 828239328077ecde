/*
 * Match-three manager singleton built on BaseManager; its dispose hook and Initialize contain no
 * code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavinix
{
    public class Match3Manager : BaseManager<Match3Manager>
    {
        protected override void CustomDispose()
        {
        }
        public static void Initialize()
        {
        }
    }

}
