/*
 * Base view component for an actor. A model is bound after creation, and subclasses override the
 * loading, syncing, movement and transform hooks, whose defaults do nothing or return null.
 * ChangeLayer moves a transform, or it and its whole hierarchy, onto a named layer.
 */
using Telreto.ProjectD.Framework.Models;
using System.Collections;

namespace Telreto.ProjectD.Framework.Views
{
    public class ActorView : BaseBehaviour
    {
        public ActorModel ActorModel { get; private set; }
        public string ObjectID
        {
            // Reads through the bound model, so BindActorModel must be called first or this throws
            // NullReferenceException.
            get { return ActorModel.ObjectID; }
        }
        
        public void BindActorModel(ActorModel charModel)
        {
            ActorModel = charModel;
        }

        public virtual IEnumerator AsyncLoad()
        {
            // The default waits a single frame and ends.
            yield return null;
        }
        
        public virtual void Sync()
        {}

        public virtual void StartMoving()
        {}

        public virtual void StopMoving()
        {}

        public virtual UnityEngine.Transform TopTransform
        {
            get { return null; }
        }

        public virtual UnityEngine.Transform BodyTransform
        {
            get { return null; }
        }

        public void ChangeLayer(UnityEngine.Transform targetTransform, string layerName, bool includeChilds = true)
        {
            int layerIndex = UnityEngine.LayerMask.NameToLayer(layerName);
            if (!includeChilds)
            {
                targetTransform.gameObject.layer = layerIndex;
                return;
            }

            // The true argument includes inactive children. The result also contains
            // targetTransform itself, so the root's layer changes too.
            UnityEngine.Transform[] allChilds = targetTransform.GetComponentsInChildren<UnityEngine.Transform>(true);
            foreach (var child in allChilds)
            {
                child.gameObject.layer = layerIndex;
            }
        }
    }
}
