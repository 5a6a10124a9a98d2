using System.Collections.Generic;
using UnityEngine;
using Telreto.UI;

namespace Telreto.ProjectD
{
    /// <summary>
    /// Model base that keeps the views bound to it by attribute name and pushes its values into
    /// them through _TrySyncUIView: once when a view is bound, then whenever the attribute is synced.
    /// </summary>
    public class Document
    {
        // { [attr_name], { view } }
        private Dictionary<string, List<UIView>> _viewGroupDict = new Dictionary<string, List<UIView>>();

        public Document()
        {
        }

        public int BoundWidgetCount
        {
            get
            {
                int count = 0;
                foreach (List<UIView> viewGroup in _viewGroupDict.Values)
                    count += viewGroup.Count;
                return count;
            }
        }

        /// <summary>
        /// Binds the view to the attribute and shows the attribute's value in it at once. A view
        /// already bound to the attribute is not bound twice: binding it again shows the value
        /// again (windows rebind a document to refresh it) and gives false.
        /// </summary>
        public bool TryAddUIView(string attrName, UIView view)
        {
            List<UIView> viewGroup;
            if (!_viewGroupDict.TryGetValue(attrName, out viewGroup))
            {
                viewGroup = new List<UIView>();
                _viewGroupDict.Add(attrName, viewGroup);
            }

            bool isNew = !viewGroup.Contains(view);
            if (isNew)
                viewGroup.Add(view);
            _TrySyncUIView(attrName, view);
            return isNew;
        }

        public bool TryRemoveUIView(string attrName, UIView view)
        {
            List<UIView> viewGroup;
            if (!_viewGroupDict.TryGetValue(attrName, out viewGroup))
                return false;

            return viewGroup.Remove(view);
        }

        public void ClearViewGroupDict()
        {
            _viewGroupDict.Clear();
        }

        /// <summary>
        /// Shows the attribute's value in every view bound to it; false when none is bound.
        /// </summary>
        public bool TrySyncAttrUIViews(string attrName)
        {
            List<UIView> viewGroup;
            if (!_viewGroupDict.TryGetValue(attrName, out viewGroup))
                return false;

            foreach (UIView view in viewGroup)
                _TrySyncUIView(attrName, view);
            return true;
        }

        public void SyncAllUIViews()
        {
            foreach (KeyValuePair<string, List<UIView>> viewGroupPair in _viewGroupDict)
            {
                foreach (UIView view in viewGroupPair.Value)
                    _TrySyncUIView(viewGroupPair.Key, view);
            }
        }

        /// <summary>
        /// Shows one attribute's value in one view. Subclasses handle their attributes and pass
        /// the rest on to base; an attribute nobody handles gives false.
        /// </summary>
        protected virtual bool _TrySyncUIView(string attrName, UIView view)
        {
            return false;
        }

        /// <summary>
        /// The bound view itself is the widget: a view of another type gives false.
        /// </summary>
        protected bool _TryGetUIWidget<T>(UIView view, out T outWidget) where T : UIWidget
        {
            outWidget = view as T;
            return outWidget != null;
        }

        protected bool _TryGetUIContainer<T>(UIView view, out T outContainer) where T : UIWidgetContainer
        {
            outContainer = view as T;
            return outContainer != null;
        }

        protected bool _TrySetLabel(UIView view, string text)
        {
            UILabel label;
            if (!_TryGetUIWidget(view, out label))
                return false;

            label.text = text;
            return true;
        }

        protected bool _TrySetLabel(UIView view, string format, params object[] args)
        {
            return _TrySetLabel(view, string.Format(format, args));
        }

        /// <summary>
        /// Loads the sprite at the resource path into a UI2DSprite; on a failed load the old sprite
        /// stays and false is returned.
        /// </summary>
        protected bool _TrySet2DSprite(UIView view, string spriteName)
        {
            UI2DSprite sprite;
            if (!_TryGetUIWidget(view, out sprite))
                return false;

            Sprite targetSprite;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(spriteName, out targetSprite))
                return false;

            sprite.sprite2D = targetSprite;
            return true;
        }

        protected bool _TrySetProgressBar(UIView view, float value)
        {
            UIProgressBar progressBar;
            if (!_TryGetUIContainer(view, out progressBar))
                return false;

            progressBar.value = value;
            return true;
        }

        protected bool _TrySetImageLabel(UIView view, int number)
        {
            SpriteNumLabel imageLabel = view as SpriteNumLabel;
            if (imageLabel == null)
                return false;

            imageLabel.SetNumber(number);
            return true;
        }

        /// <summary>
        /// Counts the label from one number to the other with its tweener, adding one on first use.
        /// </summary>
        protected bool _TrySetTweenLabel(UIView view, int from, int to, float duration, string format)
        {
            UILabel label;
            if (!_TryGetUIWidget(view, out label))
                return false;

            MRTweener tweener = label.gameObject.GetComponent<MRTweener>();
            if (tweener == null)
                tweener = label.gameObject.AddComponent<MRTweener>();

            tweener.duration = duration;
            tweener.SetTweenLabel(from, to, format);
            tweener.ResetToBeginning();
            tweener.PlayForward();
            return true;
        }

        /// <summary>
        /// Shows the first count cells of a grid and hides the rest, then lays the grid out again.
        /// </summary>
        protected bool _TrySetGridCell(UIView view, int count)
        {
            UIGrid grid;
            if (!_TryGetUIContainer(view, out grid))
                return false;

            Transform gridTransform = grid.transform;
            for (int i = 0; i < gridTransform.childCount; ++i)
                gridTransform.GetChild(i).gameObject.SetActive(i < count);

            grid.Reposition();
            return true;
        }
    }
}
