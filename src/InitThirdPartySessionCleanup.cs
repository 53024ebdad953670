/*
 * Clears a leftover third-party session when constructed. If the user is still in one, it syncs
 * the user with the customer and clears the flag in the callback. Otherwise ResultReturned is true
 * at once.
 */
using UnityEngine;

public class InitThirdPartySessionCleanup
{
    public bool ResultReturned;
    
    public InitThirdPartySessionCleanup()
    {
        ResultReturned = false;

        // Cleanup any old sessions
        if(UserManager.Instance.User.InThirdPartySession)
        {
            UserManager.Instance.SyncUserWithCustomer(SyncWithCustomerCallback);
        }
        else
        {
            ResultReturned = true;
        }
    }

    void SyncWithCustomerCallback()
    {
        UserManager.Instance.User.InThirdPartySession = false;
        ResultReturned = true;
    }

    public string GetName()
    {
        return "InitThirdPartySessionCleanup";
    }
}
