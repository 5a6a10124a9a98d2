/*
 * Reports a finished scene load, carrying the scene's name; the name is fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class SceneLoadCompleteObjectEvent : ObjectEvent
    {
        public SceneLoadCompleteObjectEvent(string sceneName)
        {
            SceneName = sceneName;
        }

        public string SceneName { get; private set; }
    }
}
