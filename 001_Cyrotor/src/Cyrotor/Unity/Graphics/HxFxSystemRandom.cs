/*
 * Component that, when loaded, only logs a warning asking for its removal and adds nothing else to
 * the base component.
 */
namespace Cyrotor.Unity.Graphics
{
    public class HxFxSystemRandom : HxFxSystemComponent
    {
        public HxFxSystemRandom()
        {

        }

        public override void Load(IHxFxSystem hxFxSystemManager)
        {
            base.Load(hxFxSystemManager);
            
            Diagnostics.LogWarning("HxFxSystemRandom is deprecated please remove the component.");
        }
    }
}
