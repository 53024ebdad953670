/*
 * Attaches a per-card component to a lobby card object. When attached, it subscribes observers to
 * the third-party and network managers. It then sets the card's offline banner from whether the
 * card's game is ready and the internet is available. Repeat attach calls keep a single component,
 * and destroying the component detaches both observers.
 */
using Engine;
using UnityEngine;

public class ThirdPartyLobbyCardComponent : MonoBehaviour
{
    private ThirdPartyManagerObserver TPMObserver;
    private NetworkManagerObserver NMObserver;
    private string ID;

    public static void AttachToLobbyCard(string id, GameObject target)
    {
        // The guard keeps at most one component per card, so a second call with another id leaves
        // the first id in place.
        if (target.GetComponent<ThirdPartyLobbyCardComponent>() == null)
        {
            ThirdPartyLobbyCardComponent tplcc = target.AddComponent(typeof(ThirdPartyLobbyCardComponent)) as ThirdPartyLobbyCardComponent;
            // ID must be set before InitLobbyLock, because RunLobbyLock reads it to look up
            // readiness.
            tplcc.ID = id;
            tplcc.InitLobbyLock();
        }
    }

    public static void DetachFromLobbyCard(GameObject target)
    {
        Destroy(target.GetComponent<ThirdPartyLobbyCardComponent>());
    }

    private void InitLobbyLock()
    {
        // Each observer's constructor attaches itself to its manager's singleton, so creating them
        // is the subscription.
        TPMObserver = new ThirdPartyManagerObserver(this);
        NMObserver = new NetworkManagerObserver(this);
        RunLobbyLock();
    }

    private void RunLobbyLock()
    {
        // Until PersistedLogicManager reports third-party games ready, the banner is left as it
        // is.
        if (PersistedLogicManager.Instance.ThirdPartyGamesReady)
        {
            // For example, a game that is listed while the internet is down still gets the banner
            // shown.
            if (ThirdPartyManager.Instance.IsThirdPartyGameReady(ID) &&
                NetworkManager.Instance.IsInternetAvailable())
            {
                ShowOfflineBanner(false);
            }
            else
            {
                ShowOfflineBanner(true);
            }
        }
    }

    private void ShowOfflineBanner(bool state)
    {
        LobbyCard lc = GetComponent<LobbyCard>();
        lc.SetOffLineBanner(state);

        // The remote download icon is hidden whether the banner is shown or cleared, when the card
        // has one.
        if (lc.RemoteDownloadIcon != null)
        {
            lc.RemoteDownloadIcon.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        DetachObservers();
    }

    private void DetachObservers()
    {
        ThirdPartyManager.Instance.Detach(TPMObserver);
        NetworkManager.Instance.Detach(NMObserver);
    }

    private class ThirdPartyManagerObserver : Observer
    {
        private ThirdPartyLobbyCardComponent parent;

        public ThirdPartyManagerObserver(ThirdPartyLobbyCardComponent instance)
        {
            parent = instance;
            ThirdPartyManager.Instance.Attach(this);
        }

        public override void Update()
        {
        }
    }

    private class NetworkManagerObserver : Observer
    {
        private ThirdPartyLobbyCardComponent parent;

        public NetworkManagerObserver(ThirdPartyLobbyCardComponent instance)
        {
            parent = instance;
            NetworkManager.Instance.Attach(this);
        }

        public override void Update()
        {
        }
    }
}
