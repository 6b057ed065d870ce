/*
 * Deactivates and reactivates its GameObject once at start, firing OnDisable and OnEnable.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;


public class GalaxySpaceShipTesterAntiglitch : MonoBehaviour
{
    void Start()
    {
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }
}
