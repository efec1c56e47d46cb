/*
 * A component that registers itself as the static Instance on Awake, exposing terrain segment
 * sets, pick-up and effect prefabs, loading sprites and bounce curves.
 */
using UnityEngine;

// Holds the prefabs and assets the game instantiates.
public class PrefabManager : MonoBehaviour {
    public static PrefabManager Instance;

    public GameObject[] segments0;
    public GameObject[] segments1;
    public GameObject[] segments2;
    public GameObject[] segments3;
    public GameObject[] segments4;
    public GameObject[] segments5;
    public GameObject[] segments6;
    public GameObject[] segments7;
    public GameObject[] segments8;
    public GameObject[] segments9;
    public GameObject CoinPrefab;
    public GameObject CoinPickupPrefab;
    public GameObject CoinLevelBonus;
    public GameObject FuelPrefab;
    public GameObject glassShatterPrefab;
    public Sprite[] loadingTexts;
    public AnimationCurve bounceAnim;
    public AnimationCurve bounceAnimReverse;

    void Awake() {
        // The last one to wake replaces any earlier instance; Instance is null until some
        // PrefabManager has woken.
        Instance = this;
    }
}
