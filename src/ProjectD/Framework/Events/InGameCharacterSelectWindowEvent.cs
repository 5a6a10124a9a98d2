/*
 * Window event carrying a character's object ID, which the HUD then focuses.
 */
namespace Telreto.ProjectD.Framework.Events
{
	public class InGameCharacterSelectWindowEvent : WindowEvent {
		public InGameCharacterSelectWindowEvent(string objectID) {
			ObjectID = objectID;
		}

		public string ObjectID { get; private set; }
	}
}
