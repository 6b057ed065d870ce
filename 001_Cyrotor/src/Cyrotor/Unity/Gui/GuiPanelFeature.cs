/*
 * Reusable panel piece that is bound to a content string, a target and a context. It initializes
 * lazily on the first Bind, and Unbind clears all three. FailAndHide logs an error prefixed with
 * the runtime type and hides the feature's transform.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

namespace Cyrotor.Unity.Gui
{
    public abstract class GuiPanelFeature : GuiBehaviour
    {
        public string PrefabPath { get; set; }

        protected string content;

        protected object target;

        protected object context;

        private bool initialized;

        /// <summary>
        /// Initialize runs only until it has set initialized. An override that skips the base call
        /// therefore runs again on every Bind.
        /// </summary>
        public virtual void Bind(string content, object target, object context)
        {
            if (!this.initialized)
            {
                this.Initialize();
            }
            this.content = content;
            this.target = target;
            this.context = context;
        }

        public virtual void Unbind()
        {
            this.content = null;
            this.target = null;
            this.context = null;
        }

        protected virtual void Initialize()
        {
            this.initialized = true;
        }

        protected virtual void FailAndHide(string format, params object[] args)
        {
            Gui.LogError(base.GetType() + ": " + format, args);
            this.AgeTransform.Visible = false;
        }
    }
}
