using UnityEngine;
using System.Collections.Generic;

namespace Quavinix
{
    public class TrashCan : MonoBehaviour {

        /// <summary>
        /// The GameObject that houses the dormant objects
        /// </summary>
        public static GameObject Container {get; private set; }

        /// <summary>
        /// Creates the TrashCan container object under the app object
        /// </summary>
        public static void Create () {
            // Must run before DestroyAll, which parents objects under Container.
            Container = ObjectUtil.CreateEmptyObject("[TrashCan]", QuavinixApp.Instance.gameObject);
        }

        /// <summary>
        /// puts a gameobject into the TrashCan container and destroys it removes the game object no matter what
        /// </summary>
        /// <param name="parent"></param>
        public static void DestroyAll(GameObject parent, bool keepParent=false)
        {
            DestroyAll(parent.transform, keepParent);
        }

        /// <summary>
        /// puts a transform into the TrashCan container and destroys it removes the game object no matter what
        /// </summary>
        /// <param name="parent"></param>
        public static void DestroyAll(Transform parent, bool keepParent = false)
        {
            if(parent.childCount > 0)
            {
                // Children are copied first because reparenting them during the foreach would
                // change the child list being enumerated.
                List<Transform> childrenToRemove = new List<Transform>(parent.childCount);

                foreach (Transform child in parent)
                {
                    childrenToRemove.Add(child);
                }

                foreach (Transform child in childrenToRemove)
                {
                    // Depth-first: descendants are reparented, disposed and destroyed before their
                    // parent.
                    DestroyAll(child, false);
                }
            }            

            if(!keepParent)
            {
                // Destroy is deferred until the end of the frame. Reparenting first removes the
                // object from its hierarchy immediately.
                parent.SetParent(Container.transform);

                // Only a DisposableBehaviour on this object itself is disposed; its children were
                // handled by the recursion.
                DisposableBehaviour db = parent.GetComponent<DisposableBehaviour>();
                if (db != null)
                {
                    db.Dispose();
                }

                Destroy(parent.gameObject);
            }
        }
    }
}
