/*
 * Returns this object to the game object pool, either on the LateUpdate after an animation event
 * or, if delay is positive, that many seconds after each enable.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class SelfDestruct : MonoBehaviour {

	bool destruct = false;

	/// <summary>
	/// Zero or negative disables the timed recycle.
	/// </summary>
	[SerializeField] float delay = -1;

	public void OnDestructAnimEvent(){
		destruct = true;
	}

	[ContextMenu("Destruct")]
	void DoDestruct(){
		IGameObjectPoolService goPool = Services.GetService<IGameObjectPoolService>();
		goPool.Recycle(gameObject);
	}

	void OnEnable(){
		if(delay > 0){
			Invoke("DoDestruct", delay);
		}
	}	

	void LateUpdate(){
		if(destruct){
			DoDestruct();
			destruct = false;
		}
	}
}
