// Stand-in for the UnityEngine.UI layout and scrolling components: nothing is laid out; they keep their settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ScrollRect : UIBehaviour
    {
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        /// <summary>
        /// Stored only; Unity's ScrollRect moves its content instead.
        /// </summary>
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { m_NormalizedPosition.y = value; } }
    }
}
