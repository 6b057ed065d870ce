/*
 * Animates an AgePrimitiveLabel by replacing its text every 0.2 seconds with characters sampled at
 * random from its starting text. Start copies that text as the character pool and fixes the length
 * once, at 7 to 11 characters since the integer Random.Range excludes 12. Without the label
 * component, nothing runs.
 */
using System;
using System.Collections;
using UnityEngine;

public class MainMenuRandomLabel : MonoBehaviour
{
	private void Start()
	{
		AgePrimitiveLabel component = base.GetComponent<AgePrimitiveLabel>();
		if (component)
		{
			this.label = component;
			this.endlessText = string.Copy(this.label.Text);
			this.characterCount = UnityEngine.Random.Range(7, 12);
			base.StartCoroutine(this.Animate());
		}
	}

	private IEnumerator Animate()
	{
		for (;;)
		{
			yield return new WaitForSeconds(0.2f);
			// Checked on every tick so that a destroyed label is skipped, while the loop itself
			// keeps going.
			if (this.label)
			{
				char[] array = new char[this.characterCount];
				for (int i = 0; i < this.characterCount; i++)
				{
					int index = UnityEngine.Random.Range(0, this.endlessText.Length - 1);
					array[i] = this.endlessText[index];
				}
				this.label.Text = new string(array);
			}
		}
	}

	private AgePrimitiveLabel label;

	private string endlessText;

	private int characterCount;
}
