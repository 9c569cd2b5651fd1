// Stand-in for Unity's UnityEngine.Behaviour (the engine is not here): a component that can be
// enabled and disabled; keeps the Awake/OnEnable/OnDisable/OnDestroy order of the engine.
using System;

namespace UnityEngine
{
    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        private bool awoken;
        private bool enabledCalled;

        /// <summary>
        /// Here this can still be read and written after the component is destroyed. In Unity,
        /// using a destroyed component throws MissingReferenceException.
        /// </summary>
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                RefreshEnabledState();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return !destroyed && enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal virtual void ResetLifecycle()
        {
            awoken = false;
            enabledCalled = false;
        }

        /// <summary>Called right after AddComponent: Awake and OnEnable when the object is active.</summary>
        internal void Attached()
        {
            if (gameObject.activeInHierarchy)
            {
                EnsureAwake();
                RefreshEnabledState();
            }
        }

        internal void HierarchyActiveChanged(bool isActive)
        {
            if (isActive)
            {
                EnsureAwake();
            }
            RefreshEnabledState();
        }

        private void EnsureAwake()
        {
            if (!awoken)
            {
                awoken = true;
                OnAwakeInternal();
            }
        }

        private void RefreshEnabledState()
        {
            if (destroyed || gameObject == null)
            {
                return;
            }
            bool shouldBeEnabled = enabledFlag && gameObject.activeInHierarchy;
            if (shouldBeEnabled && !awoken)
            {
                return;
            }
            if (shouldBeEnabled && !enabledCalled)
            {
                enabledCalled = true;
                OnEnableInternal();
            }
            else if (!shouldBeEnabled && enabledCalled)
            {
                enabledCalled = false;
                OnDisableInternal();
            }
        }

        internal virtual void OnAwakeInternal()
        {
        }

        internal virtual void OnEnableInternal()
        {
        }

        internal virtual void OnDisableInternal()
        {
        }

        internal virtual void OnDestroyInternal(bool wasAwoken)
        {
        }

        internal override void OnDestroyedInternal()
        {
            if (enabledCalled)
            {
                enabledCalled = false;
                OnDisableInternal();
            }
            OnDestroyInternal(awoken);
            base.OnDestroyedInternal();
        }
    }
}
