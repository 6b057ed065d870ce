/*
 * Serves as a galaxy target that gives fixed answers. Section lookups return 0 or null, the bounds
 * come from serialized fields, and the target always reports itself alive. Once InitMotionFollower
 * registers a follower, Update copies the follower's pose onto the transform. Predictions ask the
 * follower for a given time and otherwise use the current transform. HxFxColliderIndex finds or
 * adds the collider on its first call and caches it.
 */
using UnityEngine;

public class FakeGalaxyTarget : MonoBehaviour, IGalaxyTarget
{
	public EncounterEntityMotionFollower MotionFollower { get; private set; }
	
	public int GetSectionId(string sectionName)
	{
		return 0;
	}
	
	public IGalaxyModuleSection GetSection(int sectionId)
	{
		return null;
	}
	
	public Bounds GetInnerBounds(float time)
	{
		return this.innerBounds;
	}
	
	public Bounds GetOuterBounds(float time)
	{
		return this.outerBounds;
	}
	
	public Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime)
	{
		// These defaults stay in use only when no follower exists, because the out parameters
		// overwrite them.
		Quaternion rotation = myTransform.rotation;
		Vector3 position = myTransform.position;
		if(MotionFollower != null)
			MotionFollower.GetPositionAndRotationAtTime(absoluteTime, out position, out rotation, false);
		Matrix4x4 mat = Matrix4x4.TRS(position, rotation, new Vector3(1.0f, 1.0f, 1.0f));
        return mat;
	}
	
	public int HxFxColliderIndex()
	{
		// Only the first call sets up the collider; later calls return the cached ParameterIndex.
		if(hxFxCollider == null)
		{
			hxFxCollider = transform.GetComponent<HxFxCollider>();
			if(hxFxCollider == null)
			{
				// A collider added here gets renderer context 1 before Load runs.
				hxFxCollider = gameObject.AddComponent<HxFxCollider>();
				hxFxCollider.SetRendererContextIndex(1);
			}
			hxFxCollider.Load();

			// The effect system is looked up by the collider's own renderer context index.
			var hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<Cyrotor.Unity.Graphics.IHxFxSystem>(hxFxCollider.RendererContextIndex);
			hxFxCollider.CreateColliderImpactUniqueId(hxFxSystem);
		}
		return hxFxCollider.ParameterIndex;
	}
	
	public bool StillAlive(float time)
	{
		return true;
	}
	
	public void InitMotionFollower(EncounterEntityMotionController motionController, Vector3 formationOffset)
	{
		this.MotionFollower = new EncounterEntityMotionFollower(formationOffset, 0.0);
		motionController.RegisterFollower(this.MotionFollower, false);
	}			
	
	private void Awake()
	{
		myTransform = this.transform;
	}
	
	private void Update()
	{
		// Without a follower, the transform is left where it is.
		if(MotionFollower == null)
			return;
		myTransform.position = MotionFollower.Position;
		myTransform.rotation = MotionFollower.Rotation;
	}
	
	private HxFxCollider hxFxCollider;
	private Transform myTransform;
	[SerializeField] private Bounds innerBounds = new Bounds();
	[SerializeField] private Bounds outerBounds = new Bounds();
}
