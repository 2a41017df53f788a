using UnityEngine;

/// <summary>
/// A trigger that applies its weather when the player touches it.
/// </summary>
public class WeatherPickup : MonoBehaviour {

	public WeatherManager.WeatherConditionsEnum weatherCondition;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

    void OnTriggerEnter(Collider col) {
        // The pickup is removed from PickupManager before Destroy, so that list no longer holds
        // it.
        if (col.gameObject.tag == "Player") {
            WeatherManager.PickedUp(weatherCondition);
            PickupManager.instance.RemoveIfPresent(gameObject);
            Destroy(gameObject);
        }
    }
}
