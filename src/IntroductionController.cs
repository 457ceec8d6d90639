/*
 * Shows the Sequence objects one at a time: Init starts at the first, each Click advances, and
 * after the last, Next is shown and this object hidden.
 */
using UnityEngine;

public class IntroductionController : MonoBehaviour {


	public GameObject[] Sequence;

	public GameObject Next;

	private int current;

	public void Init()
	{
		current = 0;
		SetCurrent ();
	}

	private void SetCurrent()
	{
		for (int i = 0; i < Sequence.Length; i++)
		{
			Sequence [i].SetActive ((i == current));
		}
	}

	public void Click()
	{
		current++;
		SetCurrent ();
		// Past the end, SetCurrent has already hidden every step.
		if (current >= Sequence.Length) {
			Next.SetActive (true);
			gameObject.SetActive (false);
		}
	}
}
