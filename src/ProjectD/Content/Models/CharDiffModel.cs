/*
 * Computes the per-stat difference between two character models and shows it on UI labels, colored
 * by sign. DiffCharacterModels builds the instance, and _TrySyncUIView then routes each attribute
 * name to _TrySetDiffLabel with the matching delta.
 */
namespace Telreto.ProjectD.Content.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Tables;
    using UnityEngine;

    public class CharDiffModel : Document
    {
        private float _healthPoint = 0f;
        private float _attackPoint = 0f;
        private float _defencePoint = 0f;

        /// <summary>
        /// Each stat is the test value minus the main value, so a gain in the test model is
        /// positive: health of 100 in main and 120 in test gives +20.
        /// </summary>
        public static CharDiffModel DiffCharacterModels(CharacterModel mainCharModel,
                                                        CharacterModel testCharModel)
        {
            CharDiffModel diffModel = new CharDiffModel();

            // With either model null, the result keeps all three deltas at zero, which shows as
            // blank labels.
            if (mainCharModel == null || testCharModel == null)
                return diffModel;

            diffModel._healthPoint = testCharModel.HealthPoint - mainCharModel.HealthPoint;
            diffModel._attackPoint = testCharModel.AttackPoint - mainCharModel.AttackPoint;
            diffModel._defencePoint = testCharModel.DefencePoint - mainCharModel.DefencePoint;

            return diffModel;
        }

        public float HealthPoint
        {
            get { return _healthPoint; }
        }

        public float AttackPoint
        {
            get { return _attackPoint; }
        }

        public float DefencePoint
        {
            get { return _defencePoint; }
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch ( attrName )
            {
                // The UI attribute name here is HitPoint, while the value it shows is
                // _healthPoint.
                case "HitPoint":
                    return _TrySetDiffLabel(view,_healthPoint);
                case "AttackPoint":
                    return _TrySetDiffLabel(view, _attackPoint);
                case "DefencePoint":
                    return _TrySetDiffLabel(view, _defencePoint);
            }

            return base._TrySyncUIView(attrName, view);
        }

        private bool _TrySetDiffLabel(UIView view, float delta)
        {
            UILabel label;
            if ( _TryGetUIWidget(view, out label) == false )
                return false;

            // Negative and positive deltas get different colors; a zero delta shows a single
            // space, so the label looks empty.
            if ( delta < 0f )
            {
                // The trailing space is part of the text, so a delta of -5 displays as "-5 ".
                label.text = string.Format("{0} ", delta);
                label.color = new Color(255, 0, 0);
            }
            else if ( delta > 0f )
            {
                label.text = string.Format("{0} ", delta);
                label.color = new Color(0, 0, 255);
            }
            else
            {
                label.text = " ";
                label.color = new Color(0, 0, 0);
            }
            return true;
        }
    }
}
