/*
 * Animation events only raise a flag; the next LateUpdate plays every particle system on this
 * object and its children once.
 */
using UnityEngine;

public class ParticleAutoPlay : MonoBehaviour {

	bool playParticle = false;

	public void OnPlayParticleAnimEvent(){
		playParticle = true;
	}

	void DoPlayParticle(){
		ParticleSystem[] partSystems = GetComponentsInChildren<ParticleSystem>();
		int i;
		for(i = 0; i < partSystems.Length; i++){
			if(partSystems[i] != null){
				partSystems[i].Play();
			}
		}
	}
	
	void LateUpdate(){
		if(playParticle){
			DoPlayParticle();
			playParticle = false;
		}
	}
}
