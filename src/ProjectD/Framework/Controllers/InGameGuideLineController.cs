/*
 * Draws a stretched, fading line from one character to its current target actor. A guide line
 * window event for this character starts a countdown, and Update redraws the line every frame
 * while the countdown lasts, fading it by the remaining time and hiding it afterwards. The line
 * object is cloned from a prefab on the first draw and cached with its material, scale and tint,
 * then repositioned between the two actors each frame. Entering a wave suppresses requests until
 * the character is wounded, and the character's death destroys the line.
 */
using System.Linq;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class InGameGuideLineController : BaseBehaviour
    {
        /// <summary>
        /// Must be bound through BindModel before any event arrives, because every handler checks
        /// IDs on it without a null test.
        /// </summary>
        protected Models.CharacterModel _charModel = null;

        /// <summary>
        /// Used only to confirm that the target still has a controller before drawing.
        /// </summary>
        Managers.CharacterManager _charManager = null;

        bool _enableGuideLine = false;

        /// <summary>
        /// Created by _PrepareLineRender as a sibling of this object under the same parent. The
        /// scale, material, tint and texture ratio fields below are captured from it at that
        /// moment.
        /// </summary>
        Transform _cachedLineTransform = null;
        Material _cachedMaterial = null;
        Vector3 _cachedLineScale = Vector3.zero;
        Color _cachedColor = Color.black;
        float _textureRatio = 1.0f;
        /// <summary>
        /// Set on wave entry and cleared when this character is wounded. While it is set, guide
        /// line requests for this character are dropped.
        /// </summary>
        bool _ignoreNextLineRequest = false;

        float _remainTime = 0.0f;

        // LifeCycle methods..

        public void BindModel(Models.CharacterModel model)
        {
            _charModel = model;
        }

        public void BindCharacterManager(Managers.CharacterManager charManager)
        {
            _charManager = charManager;
        }

        protected override void _OnAwake()
        {
            base._OnAwake();

            _enableGuideLine = true;

            ObjectEventManager.RegisterEvent<Events.CharacterDiedObjectEvent>(_OnCharacterDied);
            ObjectEventManager.RegisterEvent<Events.ActorWoundedObjectEvent>(_OnActorWounded);
            ObjectEventManager.RegisterEvent<Events.WaveStateChangedObjectEvent>(_OnWaveStateChanged);
            WindowEventManager.RegisterEvent<Events.ActorGuideLineWindowEvent>(_OnActorGuideLineRequested);
        }

        protected override void _OnDestroy()
        {
            base._OnDestroy();

            ObjectEventManager.UnregisterEvent<Events.CharacterDiedObjectEvent>(_OnCharacterDied);
            ObjectEventManager.UnregisterEvent<Events.ActorWoundedObjectEvent>(_OnActorWounded);
            ObjectEventManager.UnregisterEvent<Events.WaveStateChangedObjectEvent>(_OnWaveStateChanged);
            WindowEventManager.UnregisterEvent<Events.ActorGuideLineWindowEvent>(_OnActorGuideLineRequested);
        }

        // Event handlers..

        void _OnWaveStateChanged(Events.WaveStateChangedObjectEvent ev)
        {
            if (ev.WaveState.Equals(States.WaveState.WAVE_ENTER))
            {
                _ignoreNextLineRequest = true;
            }
        }

        /// <summary>
        /// Only this character's death matters, and the line object is destroyed rather than
        /// hidden.
        /// </summary>
        void _OnCharacterDied(Events.CharacterDiedObjectEvent ev)
        {
            if (false == _charModel.IsObjectID(ev.CharacterModel.ObjectID))
            {
                return;
            }

            if (null != _cachedLineTransform)
            {
                Destroy(_cachedLineTransform.gameObject);
            }
        }

        void _OnActorWounded(Events.ActorWoundedObjectEvent ev)
        {
            if (false == _charModel.IsObjectID(ev.ActorModel.ObjectID))
            {
                return;
            }

            _ignoreNextLineRequest = false;
        }

        void _OnActorGuideLineRequested(Events.ActorGuideLineWindowEvent ev)
        {
            if (false == _charModel.IsObjectID(ev.ObjectID))
            {
                return;
            }

            if (_ignoreNextLineRequest)
            {
                return;
            }

            _ShowGuideLineToTarget(ev.GuideLineDuration);
        }

        /// <summary>
        /// A negative duration means show indefinitely: -1 becomes float.MaxValue, and Update's
        /// fade ratio then far exceeds 1 until _DrawLine clamps it. With the guide line disabled
        /// the countdown is zeroed, so Update hides the line instead.
        /// </summary>
        void _ShowGuideLineToTarget(float hideTime)
        {
            _remainTime = hideTime;

            if (hideTime < 0.0f)
            {
                _remainTime = float.MaxValue;
            }

            if (false == _enableGuideLine)
            {
                _remainTime = 0.0f;
            }
        }

        /// <summary>
        /// With no living target the line is hidden. While the character is moving, resting or
        /// lining up, the line is left as last drawn. It is redrawn only if the character manager
        /// has a controller for the target.
        /// </summary>
        void _ShowGuideLine(Models.ActorModel targetModel, float alpha = 1.0f)
        {
            // if there is no picked target monster around character, let's hide the guide line..
            if (null == targetModel ||
                false == targetModel.IsAlive)
            {
                if (null != _cachedLineTransform)
                {
                    _cachedLineTransform.gameObject.SetActive(false);
                }
                return;
            }

            if (_charModel.IsInStateIDs(States.CharacterState.MOVING,
                                        States.ActorState.RESTING,
                                        States.CharacterState.LINE_UP))
            {
                return;
            }

            CharacterController ctrl;
            if (_charManager.TryGetCtrl(targetModel.ObjectID, out ctrl))
            {
                // update the line position & direction..
                var charPos = _charModel.CurrentPosition;
                var targetPos = targetModel.CurrentPosition;

                _DrawLine(charPos, targetPos, alpha);
            }
        }

        /// <summary>
        /// Alpha is the remaining time divided by the configured fade duration, so the line stays
        /// opaque until the final fade period. For example, with a 0.5 s fade and 0.25 s left,
        /// alpha is 0.5.
        /// </summary>
        void Update()
        {
            // update guide line..
            if (_remainTime > 0.0f &&
                _enableGuideLine)
            {
                _remainTime -= Time.deltaTime;
                _ShowGuideLine(_charModel.TargetActorModel, _remainTime / StaticSingleton<Configs.AppConfig>.Instance.GuideLineFadeDuration);
            }
            // no need to drawing guide line
            else if (null != _cachedLineTransform)
            {
                _cachedLineTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loads and clones the prefab only once, and only for a bound, living character. The
        /// friendly or enemy path is picked by whether the character's team is human.
        /// </summary>
        void _PrepareLineRender()
        {
            if (null == _charModel)
            {
                return;
            }

            if (false == _charModel.IsAlive)
            {
                return;
            }

            if (null != _cachedLineTransform)
            {
                return;
            }

            string lineResource = string.Empty;
            if (_charModel.TeamModel.IsHumanTeam)
            {
                lineResource = StaticSingleton<Configs.AppConfig>.Instance.FriendlyGuideLinePath;
            }
            else
            {
                lineResource = StaticSingleton<Configs.AppConfig>.Instance.EnemyGuideLinePath;
            }

            GameObject lineObj = null;
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(lineResource, out lineObj))
            {
                _cachedLineTransform = CloningHelper.Clone(transform.parent, lineObj.transform);
                _cachedLineTransform.name = string.Format("{0}_GuideLine", _charModel.ObjectID);

                _cachedLineScale = _cachedLineTransform.localScale;

                var lineRenderer = _cachedLineTransform.gameObject.GetComponent<Renderer>();
                // Renderer.material gives this renderer its own material instance, so the tint and
                // tiling changes below affect only this line.
                _cachedMaterial = lineRenderer.material;

                _cachedColor = _cachedMaterial.GetColor("_TintColor");
                // Height over width of the line texture; for example, 64 x 256 gives 0.25. It
                // keeps the texture's proportions when tiling.
                _textureRatio = (float)_cachedMaterial.mainTexture.height / _cachedMaterial.mainTexture.width;
            }
        }

        void _DrawLine(Vector3 from, Vector3 to, float alpha = 1.0f)
        {
            _PrepareLineRender();

            if (null == _cachedLineTransform)
            {
                return;
            }

            var posFrom = from;
            var posTo = to;

            // The line sits at the midpoint, rotated about z by the angle Vector3Helper derives
            // from the delta, and its x scale equals the distance, so it spans both ends. The
            // positions are written as local coordinates under the shared parent.
            var middlePos = (posTo + posFrom) / 2.0f;
            var angle = Vector3Helper.GetYSectorDegreeForTargetDelta(posTo - posFrom);

            _cachedLineTransform.gameObject.SetActive(true);
            _cachedLineTransform.localPosition = middlePos;
            _cachedLineTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
            var length = Vector3.Distance(posFrom, posTo);

            // fit the texture..
            _cachedLineScale.x = length;
            _cachedLineTransform.localScale = _cachedLineScale;

            // Tiling counts how many texture lengths fit along the line: length 4, y scale 0.5 and
            // ratio 0.25 give -4 / 0.5 * 0.25 = -2, so the texture repeats twice. The negative
            // sign mirrors it.
            _cachedMaterial.mainTextureScale = new Vector2(-length / _cachedLineScale.y * _textureRatio, 1.0f);

            // Capping at 1 absorbs the huge ratios of indefinite lines. Only the alpha of the
            // cached tint changes.
            _cachedColor.a = Mathf.Min(1.0f, alpha);
            _cachedMaterial.SetColor("_TintColor", _cachedColor);
        }
    }
}
