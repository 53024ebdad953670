/*
 * Starts customer creation with the server as soon as it is constructed, and exposes
 * ResultReturned for a caller to poll. The callback marks the user's third-party session as
 * initialized on success and logs on failure.
 */
using Talvirio.Api.Responses;
using Talvirio.Plugins.Transactions;
using UnityEngine;

public class InitCreateCustomer
{   
    MonoBehaviour UnityRunner;   
    public bool ResultReturned;
    
    public InitCreateCustomer(MonoBehaviour unityRunner)
    {
        UnityRunner = unityRunner;
        ResultReturned = false;

        // Create thirdparty session
        UserManager.Instance.CreateCustomerWithServer(true, CreateCustomerCallback);
    }
    
    void CreateCustomerCallback(TransactionAction result)
    {
        if (result.Success)
        {
            UserManager.Instance.User.HasInitializedThirdPartySession = true;
        }
        else
        {
            UnityEngine.Debug.Log("InitCreateCustomer:: failed to create customer");
        }

        // Set on both paths, so a poller stops waiting whether or not creation succeeded.
        ResultReturned = true;
    }

    public string GetName()
    {
        return "InitCreateCustomer";
    }
}
