// Stand-in for Unity's UnityEngine.MonoBehaviour (the engine is not here): a script component
// whose Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy methods are found by name and
// called by EngineLoop, with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base class of script components driven by the frame loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<Type, MessageMethods> methodCache = new Dictionary<Type, MessageMethods>();
        private bool started;
        private bool registered;

        internal MessageMethods Methods
        {
            get { return GetMethods(GetType()); }
        }

        internal bool Started
        {
            get { return started; }
        }

        internal override void ResetLifecycle()
        {
            base.ResetLifecycle();
            started = false;
            registered = false;
        }

        internal override void OnAwakeInternal()
        {
            started = false;
            Call(Methods.Awake);
        }

        internal override void OnEnableInternal()
        {
            if (!registered)
            {
                registered = true;
                EngineLoop.Register(this);
            }
            Call(Methods.OnEnable);
        }

        internal override void OnDisableInternal()
        {
            Call(Methods.OnDisable);
            if (gameObject == null || !gameObject.activeInHierarchy || destroyed)
            {
                StopAllCoroutines();
            }
            if (registered)
            {
                registered = false;
                EngineLoop.Unregister(this);
            }
        }

        internal override void OnDestroyInternal(bool wasAwoken)
        {
            StopAllCoroutines();
            CancelInvoke();
            if (wasAwoken)
            {
                Call(Methods.OnDestroy);
            }
        }

        /// <summary>Runs Start once, before the first Update the behaviour gets.</summary>
        internal void RunStartIfNeeded()
        {
            if (started)
            {
                return;
            }
            started = true;
            MethodInfo start = Methods.Start;
            if (start == null)
            {
                return;
            }
            object result = Call(start);
            IEnumerator routine = result as IEnumerator;
            if (routine != null)
            {
                StartCoroutine(routine);
            }
        }

        internal object Call(MethodInfo method, params object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
        }

        internal static MessageMethods GetMethods(Type type)
        {
            MessageMethods m;
            if (!methodCache.TryGetValue(type, out m))
            {
                m = new MessageMethods(type);
                methodCache[type] = m;
            }
            return m;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, c => true);
        }

        public void CancelInvoke()
        {
            EngineLoop.CancelInvokes(this, null);
        }

        /// <summary>The message methods a script type declares, found once by name.</summary>
        internal sealed class MessageMethods
        {
            public readonly MethodInfo Awake;
            public readonly MethodInfo OnEnable;
            public readonly MethodInfo Start;
            public readonly MethodInfo Update;
            public readonly MethodInfo LateUpdate;
            public readonly MethodInfo FixedUpdate;
            public readonly MethodInfo OnDisable;
            public readonly MethodInfo OnDestroy;
            public readonly MethodInfo OnApplicationQuit;
            public readonly MethodInfo OnApplicationPause;
            public readonly MethodInfo OnApplicationFocus;

            public MessageMethods(Type type)
            {
                Awake = Find(type, "Awake");
                OnEnable = Find(type, "OnEnable");
                Start = Find(type, "Start");
                Update = Find(type, "Update");
                LateUpdate = Find(type, "LateUpdate");
                FixedUpdate = Find(type, "FixedUpdate");
                OnDisable = Find(type, "OnDisable");
                OnDestroy = Find(type, "OnDestroy");
                OnApplicationQuit = Find(type, "OnApplicationQuit");
                OnApplicationPause = Find(type, "OnApplicationPause");
                OnApplicationFocus = Find(type, "OnApplicationFocus");
            }

            /// <summary>Finds an instance method by name on the type or its bases (private ones too).</summary>
            public static MethodInfo Find(Type type, string name)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            return m;
                        }
                    }
                }
                return null;
            }
        }
    }
}
