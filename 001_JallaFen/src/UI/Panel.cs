/*
 * Shows and hides a UI element by toggling its GameObject, and lazily caches its enclosing Canvas
 * and RectTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
    public class Panel : UIBehaviour
    {
        #region Variables

        private Canvas _parentCanvas;
        private RectTransform _rectTransform;

        #endregion

        #region Properties
        /// <summary>
        /// False while any ancestor is inactive, even right after Open.
        /// </summary>
        public virtual bool isOpen { get { return gameObject.activeInHierarchy; } }

        public Canvas parentCanvas
        {
            get
            {
                // Unity's null check also catches a destroyed Canvas, which triggers a fresh
                // lookup.
                if (_parentCanvas == null)
                {
                    _parentCanvas = GetComponentInParent<Canvas>();
                }

                return _parentCanvas;
            }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    // Yields null on a plain Transform, so the cast repeats on each access.
                    _rectTransform = transform as RectTransform;
                }

                return _rectTransform;
            }
        }

        #endregion

        #region MonoBehaviour Functions

        protected override void Awake()
        {
            base.Awake();

            if (_parentCanvas == null)
            {
                _parentCanvas = GetComponentInParent<Canvas>();
            }
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            // Reparenting may move the panel under another Canvas, so the cache is refreshed.
            _parentCanvas = GetComponentInParent<Canvas>();
        }

        #endregion

        public virtual void Open()
        {
            gameObject.SetActive(true);
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
