/*
 * Reports a cleared wave, carrying the model passed in as that wave's last character; the model is
 * fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;

    public class WaveClearObjectEvent : ObjectEvent
    {
        public WaveClearObjectEvent(CharacterModel waveLastCharModel)
        {
            CharacterModel = waveLastCharModel;
        }

        public CharacterModel CharacterModel { get; private set; }
    }
}
