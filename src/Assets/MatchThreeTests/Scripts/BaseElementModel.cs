/*
 * Abstract base for the named element definitions (blockers, cells, digs, gems, relics, rules,
 * widgets), holding their shared Name and Asset and a virtual Clear that resets both to
 * Match3.NOT_NAMED.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public abstract class BaseElementModel
    {
        public string Name = Match3.NOT_NAMED;
        public string Asset = Match3.NOT_NAMED;

        /// <summary>
        /// Calls the virtual Clear, so a subclass override runs here, after the subclass's field
        /// initializers but before its constructor body. Whatever that override sets replaces the
        /// initializer values.
        /// </summary>
        public BaseElementModel()
        {    
            Clear();
        }

        public virtual void Clear()
        {
            Name = Match3.NOT_NAMED;
            Asset = Match3.NOT_NAMED;
        }
    }
}
