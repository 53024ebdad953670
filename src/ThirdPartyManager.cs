/*
 * A lazily created singleton that holds the third-party game list fetched from the Talvirio API
 * for the current user. It offers lookups by game id and a readiness check. GetThirdPartyGamesList
 * moves State through the INIT states until a fetch first succeeds, and through the REFRESH states
 * afterwards. Success and failure both notify attached observers, while a timeout only changes
 * State.
 */
using System.Collections.Generic;
using System.Linq;
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;

public class ThirdPartyManager : Subject<Observer>
{
    public List<ThirdPartyGameData> GameList;
    private static ThirdPartyManager instance { get; set; }

    public ThirdPartyInitState State { get; protected set; }
    
    private bool HasInitialized { get; set; }

    public static ThirdPartyManager Instance
    {
        get
        {
            // Created on first access; the private constructor makes this the only way to get an
            // instance.
            if (instance == null)
                instance = new ThirdPartyManager();
            
            return instance;
        }
    }
    
    private ThirdPartyManager()
    {
        GameList = new List<ThirdPartyGameData>();
        
        State = ThirdPartyInitState.UNITIAlIZED;
        
        HasInitialized = false;
    }

    public void GetThirdPartyGamesList()
    {
        // HasInitialized turns true only on success, so a failed first fetch keeps later attempts
        // on the INIT states.
        State = !HasInitialized ? ThirdPartyInitState.REQUESTING : ThirdPartyInitState.REFRESH_REQUESTING;
        
        TalvirioCore.Api.GetThirdPartyGames(
                UserManager.Instance.User.UserID,
                new TalvirioHandler(
                (ITalvirioResponse response) =>
                {
                    var res = (GetThirdPartyGamesResponse) response;
                    // Replaces the list reference as a whole instead of merging into it.
                    SetGameList(res.games);
                    
                    State = !HasInitialized
                        ? ThirdPartyInitState.INIT_SUCCESS
                        : ThirdPartyInitState.REFRESH_SUCCESS;

                    // Set after State so that the first success reports INIT_SUCCESS rather than
                    // REFRESH_SUCCESS.
                    HasInitialized = true;
                    
                    Finish(true);
                },
                (ErrorResponse failure) =>
                {
                    State = !HasInitialized
                        ? ThirdPartyInitState.INIT_FAIL
                        : ThirdPartyInitState.REFRESH_FAIL;

                    Finish(false);
                },
                (ErrorResponse timeout) =>
                {
                    // The timeout path does not call Finish, so observers are not notified here.
                    Debug.Log("GetThirdPartyGamesList Timed out.");
                    
                    State = !HasInitialized
                        ? ThirdPartyInitState.INIT_TIMEOUT
                        : ThirdPartyInitState.REFRESH_TIMEOUT;
                }),
                5.0f);
    }
    
    private void Finish(bool result)
    {
        Debug.Log("Third Party Game List result: " + result);

        // Notify is inherited from Subject and reaches every attached observer, such as the lobby
        // card observers.
        Notify();
    }

    public bool IsInitialized()
    {
        // A failed refresh sets REFRESH_FAIL, so this turns false even though GameList still holds
        // the earlier list.
        return
            State == ThirdPartyInitState.INIT_SUCCESS ||
            State == ThirdPartyInitState.REFRESH_SUCCESS;
    }

    private void SetGameList(List<ThirdPartyGameData> games)
    {
        GameList = games;
    }

    public string GetTokenByGameId(string gameId)
    {
        var game = GameList.Where(g => g.id == gameId);
        // Returns the token of the first matching game, or null when no game has that id.
        return game.Count() == 0 ? null : game.First().token;
    }

    public ThirdPartyGameData GetDataByGameId(string gameID)
    {
        ThirdPartyGameData data;
        // When no id matches, a fresh default ThirdPartyGameData is returned instead of null.
        data = new ThirdPartyGameData();
        
        foreach (ThirdPartyGameData dt in GameList)
        {
            if (dt.id == gameID)
            {
                return dt;
            }
        }

        return data;
    }
    
    public bool IsThirdPartyGameReady(string gameID)
    {
        // Both a successful fetch and internet access are required; readiness is then just whether
        // the id appears in GameList.
        if (IsInitialized() && NetworkManager.Instance.IsInternetAvailable())
        {
            foreach (var game in GameList)
            {
                if (game.id == gameID)
                {
                    return true;
                }
            }
        }
        
        Debug.Log("Third party game is not ready: " + gameID);
        return false;
    }
}
