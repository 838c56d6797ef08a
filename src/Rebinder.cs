/*
 * Connects UI buttons to a CustomInputInstance for one channel and binding index. Rebind starts an
 * interactive rebind and shows progress text through the three callbacks. Reset and Flip change
 * the channel and then refresh the label from GetBindingName.
 */
using UnityEngine;
using TMPro;

namespace TeldaLin
{
	public class Rebinder : MonoBehaviour
	{
		public int channelIndex = 0;
		public int bindingIndex = 0;
		public TMP_Text bindButtonText;

		public CustomInputInstance inputInstance;

		// Start is called before the first frame update
		void Start()
		{
			UpdateButtonText();
		}

		// Update is called once per frame
		void Update()
		{
		
		}

		public void Rebind()
		{
			if(inputInstance == null)
			{
				return;
			}
			inputInstance.Rebind(channelIndex, bindingIndex, RebindStart, RebindCanceled, RebindCompleted);
		}

		/// <summary>
		/// Unity also calls a method with this name in the editor when the component is added or
		/// reset, so this runs then as well.
		/// </summary>
		public void Reset()
		{
			if (inputInstance == null)
			{
				return;
			}
			inputInstance.Reset(channelIndex);
			UpdateButtonText();
		}

		public void Flip()
		{
			if (inputInstance == null)
			{
				return;
			}
			inputInstance.FlipAxis(channelIndex);
			UpdateButtonText();
		}

		public void UpdateButtonText()
		{
			if (bindButtonText == null)
			{
				return;
			}
			if (inputInstance == null)
			{
				return;
			}
			bindButtonText.text = inputInstance.GetBindingName(channelIndex, bindingIndex);
		}

		public void RebindStart()
		{
			if (bindButtonText == null)
			{
				return;
			}
			bindButtonText.text = "move axis";
		}

		public void RebindCanceled()
		{
			if (bindButtonText == null)
			{
				return;
			}
			bindButtonText.text = "canceled";
		}

		public void RebindCompleted()
		{
			UpdateButtonText();
		}
	}
}
