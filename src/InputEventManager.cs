using UnityEngine;
using UnityEngine.UI;

public class InputEventManager : MonoBehaviour {
	public static InputEventManager Instance;

	/// <summary>
	/// The container for the game objects that represent the resources.
	/// </summary>
	public GameObject Resources;

    /// <summary>
    /// The currently selected material type from the build menu
    /// </summary>
	public Selection Selected;

	/// <summary>
	/// The color of the currently selected material in the build menu
	/// </summary>
	public Color ActiveColor = new Color (1f, 1f, 1f);

	/// <summary>
	/// The color of all materials that are not currently selected.
	/// </summary>
	public Color InactiveClor = new Color(.5f, .5f, .5f);
	
	/// <summary>
	/// Amount of rock added each block clicked.
	/// </summary>
	public float RockFill = 1;
	
	/// <summary>
	/// Amount of soil added each block clicked.
	/// </summary>
	public float SoilFill = 1;

	/// <summary>
	/// Amount of lava added each block clicked.
	/// </summary>
	public float LavaFill = 1;
	
	/// <summary>
	/// Amount of ice added each block clicked
	/// </summary>
	public float IceFill = 1;

	/// <summary>
	/// Amount of water added each block clicked.
	/// </summary>
	public float WaterFill = 1;

	/// <summary>
	/// Amount of plant added each block clicked.
	/// </summary>
	public float PlantFill = 1;

	/// <summary>
	/// Amount of plant harvested each harvest click
	/// </summary>
	public float PlantHarvest = 1;

	/// <summary>
	/// The list of floats taht corresponds to the amounts of each material that are allocated for the turn.
	/// </summary>
	private float[] amounts = new float[(int) Selection.COUNT];

	/// <summary>
	/// Return an arrary of game objects that represent the material and harvest Buttons
	/// </summary>
	/// <returns></returns>
	private GameObject[] Objects()
	{
		// Indexed by Selection value, so slot i always holds the button for (Selection)i; COUNT
		// itself gets no slot.
		GameObject[] objects = new GameObject[(int) Selection.COUNT];
		for (int i = 0; i < objects.Length; i++)
		{
			Selection s = (Selection) i;
			string name = s.ToString ();
			// Child objects must be named like "Rock" or "Harvest": first letter upper case, rest
			// lower case. A missing child makes Find return null and the .gameObject access throw.
			name = name[0].ToString ().ToUpper () + name.Substring (1).ToLower ();
			objects[i] = Resources.transform.Find (name).gameObject;
		}
		return objects;
	}

	/// <summary>
	/// Returns the rate at which the selected material fills per block clicked.
	/// </summary>
	/// <returns>The fill rate.</returns>
	public float SelectedFillRate()
	{
		return FillRate (Selected);
	}

	/// <summary>
	/// Returns the fill rate of the passed selected material type.
	/// </summary>
	/// <returns>The rate.</returns>
	/// <param name="type">Type.</param>
	public float FillRate(Selection type)
	{
		switch (type)
		{
		case Selection.ROCK:
			return RockFill;
		case Selection.SOIL:
			return SoilFill;
		case Selection.LAVA:
			return LavaFill;
		case Selection.ICE:
			return IceFill;
		case Selection.WATER:
			return WaterFill;
		case Selection.PLANT:
			return PlantFill;
		case Selection.HARVEST:
			return PlantHarvest;
		default:
			// COUNT, or any out-of-range value cast to Selection, fills nothing.
			return 0;
		}
	}

	/// <summary>
	/// Returns the amount of the selected material type; the amount represents the quantity of that material
	/// that is allocated for player build this turn.
	/// </summary>
	/// <returns>The amount.</returns>
	public float SelectedAmount()
	{
		return Amount (Selected);
	}

	/// <summary>
	/// Return the passsed material (s) allocated quantity for this turn.
	/// </summary>
	/// <returns>The amount.</returns>
	/// <param name="s">S.</param>
	public float Amount(Selection s)
	{
		return amounts [(int)s];
	}

	/// <summary>
	/// Increments the passed material (s) allocated quantity for this turn.
	/// </summary>
	/// <param name="s">S.</param>
	/// <param name="amt">Amt.</param>
	public void IncAmount(Selection s, float amt)
	{
		amounts [(int)s] += amt;
		UpdateAmounts ();
	}

	/// <summary>
	/// Decremetns the passed material (s) allocated quantity for this turn.
	/// </summary>
	/// <param name="s">S.</param>
	/// <param name="amt">Amt.</param>
	public void DecAmount(Selection s, float amt)
	{
		// No lower bound: decrementing past zero leaves a negative allotment.
		amounts [(int)s] -= amt;
		UpdateAmounts ();
	}

	/// <summary>
	/// Remove all allocated materials for the turn.
	/// </summary>
	public void ClearAmounts()
	{
		for (int i = 0; i < amounts.Length; i++)
		{
			amounts [i] = 0;
		}
		UpdateAmounts ();
	}

	/// <summary>
	/// Sets the passed material (s) allocated quantity for this turn with value v.
	/// </summary>
	/// <param name="s">S.</param>
	/// <param name="v">V.</param>
	public void SetAmount(Selection s, float v)
	{
		amounts [(int)s] = v;
        UpdateAmounts ();
	}

	/// <summary>
	/// Called when game object is spawned for first time.
	/// </summary>
	private void Awake()
	{
		if (Instance == null) 
		{
			Instance = this;
		} 
		else
		{
			// A second instance fails loudly instead of silently replacing the static reference.
			throw new System.ApplicationException("Expected singleton: InputEventManager");
		}
	}

	/// <summary>
	/// Called on first in-game frame; called before Update.
	/// </summary>
	private void Start()
    {
        // Runs in Start rather than Awake so the Resources children exist before their images and
        // labels are first set.
        UpdateSelection ();
        UpdateAmounts ();
	}

    /// <summary>
    /// Called when one of the build menu's buttons is pressed.
    /// </summary>
    /// <param name="s">S.</param>
	public void OnMaterialClicked(int s)
	{
		// No range check: the button's int argument must match a Selection value, e.g. 3 selects
		// ICE.
		Selected = (Selection) s;
		UpdateSelection ();
	}
	
    /// <summary>
    /// Updates the color of each material's Button to represent which material is selected.
    /// </summary>
	private void UpdateSelection()
	{
		GameObject[] objects = Objects ();
		foreach (GameObject o in objects)
		{
			if (o != null)
			{
				Image image = o.GetComponent<Image> ();
				if (image != null)
				{
				    image.color = InactiveClor;
				}
			}
		}

		// Casting an int from the UI that is outside 0..6 makes this index throw.
		GameObject obj = objects [(int) Selected];

		if (obj != null)
		{
			Image image = obj.GetComponent<Image> ();
			if (image != null)
			{
				image.color = ActiveColor;
			}
		}
	}

	/// <summary>
	/// Update the Buttons' text to represent the quantity of a given material that is allocated for the turn.
	/// </summary>
	private void UpdateAmounts()
	{
		GameObject[] objects = Objects ();
		for (int i = 0; i < objects.Length; i++)
		{
			// Unlike UpdateSelection, this does not check for null, so every button object needs a
			// child Button with a Text below it.
			Button but = objects[i].GetComponentInChildren<Button> ();
			Text t = but.GetComponentInChildren<Text> ();
			if (t != null)
			{
				// "F0" rounds to a whole number for display, so an amount of 2.5 shows as "2" or
				// "3" while the stored value keeps its fraction.
				t.text = amounts [i].ToString ("F0");
			}
		}
	}

	/// <summary>
	/// The material types and actions available in the build menu.
	/// </summary>
	public enum Selection
	{
		/// <summary>
		/// Values double as array indices into amounts and the button list, so order and numbering
		/// must stay contiguous from 0, with COUNT last.
		/// </summary>
		ROCK = 0,
		SOIL = 1,
		LAVA = 2,
		ICE = 3,
		WATER = 4,
		PLANT = 5,
		HARVEST = 6,
		COUNT = 7
	}
}
