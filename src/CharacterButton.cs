/*
 * Shows a character's name and currency label. In Awake it links to the Character on a parent,
 * uses the first two Text children as the name and currency labels, and places a scaled copy of
 * the character's currency prefab beside the currency label. It then registers itself with the
 * character. While the character is locked, the name shows as question marks and the currency
 * stays hidden. Presses go to Charousel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterButton : MonoBehaviour{
    private Character character;
    private Text nameLabel, currencyLabel;
    private Transform currencyTransform;
    private bool showingCurrency = true;

    void Awake(){
		character = GetComponentInParent<Character>();
		Text[] links = GetComponentsInChildren<Text>();
		nameLabel = links[0];
		currencyLabel = links[1];
		currencyLabel.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		currencyTransform = Instantiate(character.currencyPrefab, currencyLabel.transform).transform;
		currencyTransform.localPosition = new Vector3(-235f, 0f, 0f);
		currencyTransform.localEulerAngles = new Vector3(0f, 0f, 20f);
		currencyTransform.localScale = new Vector3(30f, 30f, 30f);
		// Requires the currency prefab to have a ParticleSystem in its hierarchy.
		Destroy(currencyTransform.GetComponentInChildren<ParticleSystem>().gameObject);
		character.SetCharacterButton(this);
    }

    void Start(){
		if(character.locked)
			nameLabel.text = "?????";
		else
			nameLabel.text = character.GetName();
		if(showingCurrency)
			ShowCurrency();
		if(character.locked)
			HideCurrency();
    }

    private int GetCurrency(){
		return PlayerPrefs.GetInt(character.internalName + "_Points");
    }

    public void HideCurrency(){
		showingCurrency = false;
		currencyLabel.gameObject.SetActive(false);
    }

    public void ShowCurrency(){
		if(character.locked)
			return;

		showingCurrency = true;
		currencyLabel.gameObject.SetActive(true);
		string currency = GetCurrency().ToString();
		currencyLabel.text = currency;
		currencyLabel.gameObject.layer = 5;
		currencyTransform.gameObject.layer = 5;
		// Moves 8 units left for each digit from x = 40, so "125" is placed at 16.
		currencyLabel.rectTransform.anchoredPosition = new Vector2(40 - currency.Length * 8, -45);
    }

    public void Hide(){
		nameLabel.enabled = false;
		HideCurrency();
    }

    public void Show(){
		nameLabel.enabled = true;
		ShowCurrency();
    }

    public void Unlock(){
		nameLabel.text = character.GetName();
    }

    public void ButtonPress(){
		Charousel.instance.CharacterPressed(character);
    }
}
