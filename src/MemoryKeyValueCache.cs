/*
 * Keeps a tree of nested string-keyed dictionaries in memory, changes it through patch
 * dictionaries, and notifies subscribers of the top-level keys a patch touched. Apply merges the
 * patch into a shallow copy of the current data, commits the result, records old values in
 * _previousData and touched keys in _changedData, then Distribute calls each subscribed callback
 * once, in ascending Order. Patches may carry "__update__" (a dictionary whose entries replace
 * keys at that level) and "__del__" (a list of keys to remove). Register and Unregister maintain
 * the per-key subscriber lists that Distribute reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telreto
{
    // 값 타입들은 이 곳에서 처리하지 않는다.
    public class MemoryKeyValueCache
    {
        public delegate void DataChanged(Dictionary<string, object> previous, Dictionary<string, object> changed);
        
        /// <summary>
        /// One CallbackInfo is shared by every key named in a single Register call; Distribute
        /// de-duplicates by this object.
        /// </summary>
        class CallbackInfo
        {
            public int Order;
            public DataChanged Callback;
        }
        
        private readonly Dictionary<string, object> _currentData = new Dictionary<string, object>();
        
        /// <summary>
        /// Both are cleared at the start of every Apply and passed to callbacks as they are, so a
        /// callback that keeps them sees the next Apply's contents.
        /// </summary>
        private readonly Dictionary<string, object> _previousData = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _changedData = new Dictionary<string, object>();

        private Dictionary<string, List<CallbackInfo>> _subscriptionItemTable2 = new Dictionary<string, List<CallbackInfo>>();

        public MemoryKeyValueCache()
        {
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, object> _GetCur()
        {
            return _currentData;
        }
        
        public bool ContainsKey(string key)
        {
            return _currentData.ContainsKey(key);
        }
        
        /// <summary>
        /// Clear and Remove change current data without recording previous values or notifying
        /// subscribers.
        /// </summary>
        public void Clear()
        {
            _currentData.Clear();
        }

        public void Remove(string key)
        {
            _currentData.Remove(key);
        }
        
        public void Register(int order, DataChanged dataChanged, params string[] subscriptionItems)
        {
            _Register(order, dataChanged, new List<string>(subscriptionItems));
        }

        void _Register(int order, DataChanged dataChanged, List<string> subscriptionItems)
        {
            CallbackInfo info = new CallbackInfo();
            info.Callback = dataChanged;
            info.Order = order;
            
            foreach (var item in subscriptionItems)
            {
                if (_subscriptionItemTable2.ContainsKey(item) == false)
                    _subscriptionItemTable2.Add(item, new List<CallbackInfo>());

                var callbacks = _subscriptionItemTable2[item];
                
                callbacks.Add(info);
                // Re-sorted after each add so the list stays in ascending Order; List.Sort is not
                // stable, so callbacks with equal Order have no set relative order.
                callbacks.Sort((CallbackInfo lh, CallbackInfo rh) =>
                {
                    return lh.Order.CompareTo(rh.Order);
                });
            }
        }

        public void Unregister(DataChanged dataChanged)
        {
            // 이벤트를 제거한다.
            foreach (var item in _subscriptionItemTable2)
            {
                // Delegate equality compares target and method, so every registration of the same
                // handler is removed from every key; the key lists themselves stay, even when
                // empty.
                item.Value.RemoveAll(param =>
                {
                    return (param.Callback == dataChanged);
                });
            }
        }

        private void UpdateByKeyPath(string[] keyPathComps, Action<Dictionary<string, object>> updateFunc)
        {
            var keys = keyPathComps;

            // Only the first path component is recorded, once per batch, since subscriptions are
            // per top-level key.
            var key = keys.First();
            if (!_previousData.ContainsKey(key))
            {
                _previousData[key] = this.GetData<object>(key);
                _changedData[key] = this.GetData<object>(key);
            }

            // 제일 마지막을 제외한 경로를 찾는다.
            var srcData = _currentData;
            // Walks to the parent of the last component, creating missing dictionaries; a
            // non-dictionary value on the path stops the walk and updateFunc is not called.
            for (var i = 0; i < keys.Length - 1; ++i)
            {
                if (!srcData.ContainsKey(keys[i]))
                    srcData[keys[i]] = new Dictionary<string, object>();

                srcData = srcData[keys[i]] as Dictionary<string, object>;
                if (srcData == null)
                    break;
            }

            if (srcData != null)
            {
                updateFunc(srcData);
            }
        }
        
        public void Apply(Dictionary<string, object> data)
        {
            _previousData.Clear();
            _changedData.Clear();

            // Shallow copy: top-level replacements are staged here, and nested merges copy each
            // dictionary they write into.
            var copiedData = new Dictionary<string, object>(_currentData);
            _ApplyData(ref copiedData, data);

            // Top-level keys the merge removed through "__del__" leave the cache here; they appear
            // in previous but not in changed, so on their own they notify no one.
            foreach (var key in _currentData.Keys.Where(k => !copiedData.ContainsKey(k)).ToList())
            {
                _previousData[key] = _currentData[key];
                _currentData.Remove(key);
            }

            // cache에 적용
            foreach (var key in copiedData.Keys)
            {
                // Every surviving key gets its old value in previous, whether or not it changed.
                _previousData[key] = GetData<object>(key);
                _currentData[key] = copiedData[key];

                // A key counts as changed when the patch names it directly or inside the top-level
                // "__update__" dictionary.
                if (data.ContainsKey(key))
                {
                    _changedData[key] = copiedData[key];
                }
                else if (data.ContainsKey("__update__"))
                {
                    var updatedData = data["__update__"] as Dictionary<string, object>;
                    if (updatedData.ContainsKey(key))
                        _changedData[key] = copiedData[key];
                }
            }

            // 구독자에게 분배하기
            Distribute(_previousData, _changedData);
        }

        // key들이 덮어씌워진다.
        bool _ApplyData(ref Dictionary<string, object> targetData, Dictionary<string, object> curData)
        {
            // True when this level or any nested level handled an "__update__" or "__del__" entry;
            // the caller uses it to choose merge versus replace.
            bool handledProc = false;
            
            foreach (var kv in curData)
            {
                // 실제로 처리했는지 확인한다.
                if (kv.Key == "__update__")
                {
                    // Entries overwrite whole values at this level; they are not merged further.
                    var update = kv.Value as Dictionary<string, object>;
                    foreach (var updateKV in update)
                    {
                        targetData[updateKV.Key] = updateKV.Value;
                    }

                    handledProc = true;
                } else if (kv.Key == "__del__")
                {
                    // Keys are matched by ToString(), and absent keys are skipped.
                    var delete = kv.Value as List<object>;
                    foreach (var eachKey in delete)
                    {
                        var key = eachKey.ToString();
                        if (targetData.ContainsKey(key))
                            targetData.Remove(key);
                    }
                    
                    handledProc = true;
                }
                else
                {
                    var targetChild = kv.Value as Dictionary<string, object>;
                    if (targetChild != null)
                    {
                        if (!targetData.ContainsKey(kv.Key))
                            targetData[kv.Key] = new Dictionary<string, object>();

                        var originChild = targetData[kv.Key] as Dictionary<string, object>;
                        if (originChild == null)
                        {
                            originChild = new Dictionary<string, object>();
                            targetData[kv.Key] = originChild;
                        }
                        else
                        {
                            // Merged into a copy: the dictionary in the cache is the one
                            // subscribers get as the previous value.
                            originChild = new Dictionary<string, object>(originChild);
                            targetData[kv.Key] = originChild;
                        }

                        // A nested patch merges only when it, or something under it, holds
                        // "__update__" or "__del__"; otherwise the patch dictionary replaces the
                        // old value outright. With {"a": {"x": 1, "y": 2}}, patch {"a": {"x": 5}}
                        // leaves a = {"x": 5}, while {"a": {"__update__": {"x": 5}}} leaves a =
                        // {"x": 5, "y": 2}.
                        if (_ApplyData(ref originChild, targetChild))
                            handledProc = true;
                        else
                            targetData[kv.Key] = kv.Value;
                    }
                    else
                    {
                        targetData[kv.Key] = kv.Value;
                    }
                }
            }

            return handledProc;
        }

        public T GetData<T>(string key)
            where T : class
        {
            if (!_currentData.ContainsKey(key))
                return null;
            
            // Returns null when the key is missing or its value is not a T.
            return _currentData[key] as T;
        }

        void Distribute(Dictionary<string, object> previous, Dictionary<string, object> changed)
        {
            // 중복 제거를 위한 작업이다.
            List<CallbackInfo> callbackList = new List<CallbackInfo>();
            
            // Only keys in changed are looked up; a callback is collected once even if several of
            // its keys changed.
            foreach (var changeItem in changed.Keys)
            {
                if (!_subscriptionItemTable2.ContainsKey(changeItem))
                    continue;

                var callbackInfos = _subscriptionItemTable2[changeItem];
                foreach (var each in callbackInfos)
                {
                    var eachCall = each;
                    
                    if (eachCall.Callback == null)
                        continue;

                    // 이미 가지고 있음
                    if (callbackList.FindIndex(cb => (eachCall == cb)) != -1)
                        continue;

                    callbackList.Add(eachCall);
                }
            }
            
            // order 순으로 정렬을 진행한다.
            callbackList.Sort((CallbackInfo lh, CallbackInfo rh) =>
            {
                return lh.Order.CompareTo(rh.Order);
            });

            foreach (var each in callbackList)
            {
                // Every callback receives the full previous and changed dictionaries, not just the
                // entries for its own keys.
                each.Callback.Invoke(previous, changed);
            }
        }
    }    
}
