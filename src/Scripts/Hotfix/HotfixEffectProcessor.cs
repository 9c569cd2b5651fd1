/*
 * Empties the private caches of the EffectPool singleton through reflection. It first destroys the
 * game object of every non-null pooled EffectGo, then clears the pool, screen-flag and prefab
 * dictionaries. Each field is looked up by name and skipped quietly when absent or of another
 * type, since the as-casts then yield null. Any exception outside the per-item destroy is caught
 * and only logged, so callers never see it fail.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
public class HotfixEffectProcessor
{
    public static void FixCleanup()
    {
        try
        {
            HotLog.Debug(("[HotfixEffectProcessor]FixCleanup begin"));
            var instance = VeryFS.Utilities.Singleton<VeryFS.Framework.Runtime.EffectPool>.Instance;
            var t = instance.GetType();
            // FlattenHierarchy has effect only on static members, so it changes nothing for this
            // instance-field lookup.
            var fieldInfo = t.GetField("mPoolDic", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            if (fieldInfo != null)
            {
                 
                var dicQueue = fieldInfo.GetValue(instance) as Dictionary<string, Queue<EffectGo>>;
                if (dicQueue != null)
                {
                    foreach (var kv in dicQueue)
                    {
                        Debug.Log(string.Format("Key: {0}, Count: {1}", kv.Key, kv.Value.Count));
                        foreach (var item in kv.Value)
                        {
                            if (null == item)
                            {
                               continue; 
                            }
                            // A failed Destroy is caught per item, so it is logged without
                            // stopping the rest of the queue.
                            try
                            {
                                GameObject.Destroy(item.gameObject);
                            }
                            catch (Exception e)
                            {
                                Debug.Log("[HotfixEffectProcessor]Error=" + e);

                            }
                        }
                    }
                    // Cleared after the loop, not inside it, because changing a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    dicQueue.Clear();
                } 
            }
            
            var fieldInfo2 = t.GetField("mIsScreenDic", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo2 != null)
            {
                var  isScreenDic = fieldInfo2.GetValue(instance) as Dictionary<string,bool>;
                if (isScreenDic != null)
                {
                    isScreenDic.Clear(); 
                }
            }

            var fieldInfo3 = t.GetField("mPrefabDic", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo3 != null)
            {
                var  mPrefabDic = fieldInfo3.GetValue(instance) as Dictionary<string,GameObject>;
                if (mPrefabDic != null)
                {
                    mPrefabDic.Clear(); 
                }
            }
            
            
            HotLog.Debug(("[HotfixEffectProcessor]FixCleanup success"));

        }
        catch (Exception e)
        {
            HotLog.Debug(("[HotfixEffectProcessor]FixCleanup error=" + e));
        }
    }
}
}
