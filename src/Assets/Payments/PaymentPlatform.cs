/*
 * Base for store back ends: subclasses register package IDs, run start-up actions and carry out
 * purchases, while this class tracks whether product data arrived. An empty product reply starts
 * RetryInitPackages on the shared runner, which calls PurchaseManager.RetryInitPackages and so the
 * subclass's InitPackages again.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;


namespace Assets.Payments
{
    public abstract class PaymentPlatform
    {
        public bool DidInit { get; protected set; }
        protected bool m_isAlreadyRetrying;

        public bool forceBadReceiptDebugFlag { get; set; }

        public abstract void InitPackages(string[] packageIds);
        public abstract void DoGameStartActions();
        public abstract void Purchase(PurchaseAttempt attempt);

        protected System.DateTime m_lastRetryInitTime = System.DateTime.MinValue;

        protected PaymentPlatform()
        {

        }

        public virtual void ReceiveIAPProducts(List<IAPProduct> products)
        {
            if (products == null || products.Count == 0)
            {
                Debug.Log("Received null / empty IAP back from requestProductData; retrying...");
                UnityRunner.Instance.StartCoroutine(RetryInitPackages());
            }
            else
            {
                Debug.Log("Successfully received: " + products.Count + " packages from requestProductData.");
                DidInit = true;
            }
        }

        public IEnumerator RetryInitPackages()
        {
            if (!m_isAlreadyRetrying)
            {
                m_isAlreadyRetrying = true;
                // The first retry passes at once because the last retry time starts at MinValue;
                // later ones wait until 5 seconds have passed since the previous retry, and calls
                // arriving while one waits are dropped by the flag.
                yield return new WaitWhile(() => (System.DateTime.Now - m_lastRetryInitTime).TotalSeconds < 5);
                m_lastRetryInitTime = System.DateTime.Now;
                PlatformConstants.PurchaseManager.RetryInitPackages();
                m_isAlreadyRetrying = false;
            }
        }

    }
}
