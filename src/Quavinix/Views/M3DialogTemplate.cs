/*
 * Dialog base that ignores its construct data and, when shown, fades its scrim's alpha from 0 to
 * 0.5 over one second with a cubic ease-out through LeanTween.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavinix
{
	public class M3DialogTemplate : OverlayUIDialog 
    {
        public Image Scrim;

        public M3DialogTemplate()
        {

        }

        public override void Construct(params object[] data)
        {
            

        }


        protected override void InternalShowDialog()
        {
			LeanTween.value(0f, 0.5f, 1f).setOnUpdate(
				(float value) =>
				{
					// The scrim stays black; only its alpha follows the tweened value.
					Scrim.color = new Color(0f, 0f, 0f, value);
				}
			).setEase(LeanTweenType.easeOutCubic);
        }

        protected override void InternalCloseDialog()
        {

        }

    }
}
