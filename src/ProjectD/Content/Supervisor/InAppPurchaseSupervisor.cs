using UnityEngine;

using System;
using System.Collections.Generic;

using Prime31;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class InAppPurchaseSupervisor : MonoBehaviour
    {
        static InAppPurchaseSupervisor _instance;

        public static InAppPurchaseSupervisor Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }

                return _instance;
            }
        }

        protected static string LookupName = "InAppPurchaseSupervisor";


        public static void CreateInstance()
        {
            if (_instance != null) return;

            GameObject go = GameObject.Find(LookupName);

            if (go != null)
            {
                _instance = go.GetComponent<InAppPurchaseSupervisor>();
                if( _instance == null)
                {
                    _instance = go.AddComponent<InAppPurchaseSupervisor>();
                }
                return;
            }

            go = new GameObject(LookupName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<InAppPurchaseSupervisor>();
        }

        void Start()
        {
            gameObject.name = LookupName;
            DontDestroyOnLoad(gameObject);
            _marketBinding = MakeMarketBinding();
            _marketBinding.Init();
        }

        public bool IsMarketAvailable()
        {
            return _marketBinding.IsMarketAvailable();
        }

        public void RequestProductData(string[] identifiers,
            Action OnSucceed, Action OnFailed)
        {
            _marketBinding.RequestProductData(identifiers, OnSucceed, OnFailed);
        }


        public void PurchaseProduct(string indentifier,
            Action<MarketPurchasePhase> OnPhasePassed,
            PurchaseSucceed OnSucceed, Action<MarketErrorCode> OnFailed)
        {
            _marketBinding.PurchaseProduct(indentifier, OnPhasePassed, OnSucceed, OnFailed);
        }

        public bool TryCheckConsumable(Action<List<string>> onConsumeSucceed)
        {
            return _marketBinding.TryCheckConsumable(onConsumeSucceed);
        }

        public List<IMarketProduct> GetMarketProducts()
        {
            return _marketBinding.GetProducts();
        }

        //===============================================================================

        IMarketBinding _marketBinding;

        IMarketBinding MakeMarketBinding()
        {
            if (_marketBinding == null)
            {
#if UNITY_EDITOR
                _marketBinding = gameObject.AddComponent<EditorMarketBinding>();
#elif UNITY_ANDROID
                _marketBinding = gameObject.AddComponent<PlayStoreMarketBinding>();
#endif
            }
            return _marketBinding;
        }

    }
}
