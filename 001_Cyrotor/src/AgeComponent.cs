/*
 * Base for AGE components: it dumps its fields by reflection under the GameObject's path, and its
 * state check does nothing unless overridden.
 */
using UnityEngine;

public class AgeComponent : MonoBehaviour, IAgeDebugObject
{
    public virtual void Dump(AgeDebug.Dump dump)
    {
        dump.DumpViaReflection(this, AgeProfiler.GameObjectPath.GetPath(gameObject));
    }

    public virtual void CheckInternalState(bool recoverIFP = true)
    {

    }
}
