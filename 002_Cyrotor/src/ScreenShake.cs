/*
 * Camera shake singleton: each unpaused frame offsets the camera from its starting local position
 * by a random point in a sphere of the current amount. The amount falls linearly to zero, and then
 * the position is restored.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour {

	float shakeAmount;
	float shakeDecreaseSpeed; 
	
	[SerializeField] Transform camTfm;
	Vector3 initCamLocalPosition;

	public static ScreenShake Instance{get; private set;}

	/// <summary>
	/// Instance refers to the last constructed ScreenShake.
	/// </summary>
	public ScreenShake(){
		Instance = this;
	}
	
	public void Shake(float shakeAmount, float shakeDuration){
		this.shakeAmount = shakeAmount;
		// Linear decay that reaches zero after shakeDuration seconds: amount 0.5 over 0.25 s drops
		// by 2 per second.
		shakeDecreaseSpeed = shakeAmount / shakeDuration;
	}
	
	void Awake(){
		initCamLocalPosition = camTfm.localPosition;
	}

	// Update is called once per frame
	void Update () {
		if(shakeAmount == 0){
			return;
		}

		if(Time.timeScale <= 0){
			return;
		}
		
		camTfm.localPosition = initCamLocalPosition + (Random.insideUnitSphere * shakeAmount); 
		
		//decrease shake amount at a constant rate.
		shakeAmount -= Time.deltaTime * shakeDecreaseSpeed;
		if(shakeAmount <= 0){
			shakeAmount = 0;
			camTfm.localPosition = initCamLocalPosition;
		}
	}
}
