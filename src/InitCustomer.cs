/*
 * Fetches the third-party games list, then syncs the customer with the server using the first
 * game's token, and records on the user whether the third-party session was initialized. The
 * constructor starts Execute on UnityRunner. Execute attaches this observer to ThirdPartyManager,
 * requests the list and polls ResultReturned every quarter second. ThirdPartyManager calls Update;
 * that path either runs failure cleanup or hands off to the sync callback. Success, failure and
 * timeout all end in FinalizeCleanup, which sets ResultReturned and detaches the observer.
 */
using System.Collections;
using Talvirio.Api.Responses;
using Talvirio.Plugins.Transactions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InitCustomer : Observer
{
    public bool ResultReturned;
    private float TimeoutInSeconds = 5.0f;

    public InitCustomer()
    {
        ResultReturned = false;

        UnityRunner.Instance.StartCoroutine(Execute());
    }

    public IEnumerator Execute()
    {
        // Attaching before the request means a notification raised during GetThirdPartyGamesList
        // still reaches Update.
        ThirdPartyManager.Instance.Attach(this);

        ThirdPartyManager.Instance.GetThirdPartyGamesList();

        yield return WaitForResults();
    }

    IEnumerator WaitForResults()
    {
        float timeoutCounter = 0f;
        while(!ResultReturned)
        {
            yield return new WaitForSeconds(0.25f);
            timeoutCounter += 0.25f;
            // After 20 polls (5.0 / 0.25), failure cleanup sets ResultReturned, which ends the
            // loop.
            if (timeoutCounter >= TimeoutInSeconds)
            {
                OnResultFailureCleanup();
            } 
        }
    }

    /// <summary>
    /// Callback from ThirdPartyManager
    /// </summary>
    public override void Update()
    {
        if(!ThirdPartyManager.Instance.IsInitialized())
        {
            UnityEngine.Debug.Log("InitCustomer:: Could Not Fetch GamesList");
            OnResultFailureCleanup();
            return;
        }
        if(ThirdPartyManager.Instance.GameList.Count > 0)
        {
            Debug.Log("init customer update function. Spin GameList Count: " + ThirdPartyManager.Instance.GameList.Count);

            // Only the first entry's token is used for the sync, whatever the list length.
            string token = ThirdPartyManager.Instance.GameList.First().token;

            UserManager.Instance.SyncCustomerWithServer(true, SetUserCreditsTransactionCallback, token);
        }
        else
        {
            UnityEngine.Debug.LogError("InitCustomer:: Got Empty GamesList");
            OnResultFailureCleanup();
        }
    }

    void OnResultSuccessCleanup()
    {
        UserManager.Instance.User.HasInitializedThirdPartySession = true;
        FinalizeCleanup();
    }

    void OnResultFailureCleanup()
    {
        UserManager.Instance.User.HasInitializedThirdPartySession = false;
        FinalizeCleanup();
    }

    // common steps to do at success and failure cleanup
    void FinalizeCleanup()
    {
        ResultReturned = true;
        ThirdPartyManager.Instance.Detach(this);
    }

    void SetUserCreditsTransactionCallback(TransactionAction result)
    {
        if(!result.Success)
        {
            UnityEngine.Debug.Log("InitCustomer:: Got a failed transaction result on SetCustomer");
            OnResultFailureCleanup();
            return;
        }

        OnResultSuccessCleanup();
    }

    public string GetName()
    {
        return "InitCustomer";
    }
}
