/*
 * Admin page for game config versions. The constructor lays out a title text area plus Reset
 * Config and Refresh buttons. Refresh asks the server for the list of app config versions and, on
 * success, stores it in ConfigNames and calls BuildPage. Reset Config clears the user flag and the
 * stored string that GetTitle and CurrOverride consult, so the title falls back to
 * PlatformConstants.GAME_VERSION. Draw renders Rows first and then ConfigRows.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;

public class AdminGameDataPage : AdminPage
{
    private const string TITLE_TEXT = "Game And Config Data";
    private const string CONFIG_OVERRIDE_KEY = "configOverride";
    private const string GAME_VERSION_OVERRIDE = "1.64.0";

    private List<List<AdminElement>> Rows;
    private List<List<AdminElement>> ConfigRows;
    private AdminElement GameData;

    private List<String> ConfigNames;

    public int selGrid;

    public AdminGameDataPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();
        ConfigRows = new List<List<AdminElement>>();

        // The title text is taken from GetTitle() once, when the page is constructed.
        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.TEXT_AREA, GetTitle())
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Reset Config", element => {
                    UserManager.Instance.User.UnsetFlag("Overriding-Config");
                    // The constant GAME_VERSION_OVERRIDE is itself the key of the stored string,
                    // the same key that CurrOverride reads.
                    UserManager.Instance.User.UnsetString(GAME_VERSION_OVERRIDE);
                }),
                new AdminElement(AdminElementType.BUTTON, "Refresh", element => { GetConfigNames();})
            }
        );
    }

    /// <summary>
    /// Returns the string stored under GAME_VERSION_OVERRIDE when the user has one, otherwise
    /// PlatformConstants.GAME_VERSION. It does not check the Overriding-Config flag; GetTitle does
    /// that.
    /// </summary>
    protected string CurrOverride()
    {
        return UserManager.Instance.User.HasString(GAME_VERSION_OVERRIDE)
            ? UserManager.Instance.User.GetString(GAME_VERSION_OVERRIDE)
            : PlatformConstants.GAME_VERSION;
    }

    private void GetConfigNames()
    {
        // Cleared before the request, so while it is pending or after it fails ConfigNames is null
        // rather than the previous list.
        ConfigNames = null;
        TalvirioHandler handler = new TalvirioHandler(
            (ITalvirioResponse response) => {
                AppConfigVersionListResponse v = (AppConfigVersionListResponse)response;
                ConfigNames = v.VersionList;
                BuildPage();
            },
            (ErrorResponse error) => {
                // 204 and 404 are logged as information; other codes are logged as errors unless
                // the request was cancelled. BuildPage runs only on success.
                switch (error.Code)
                {
                    case 204:
                        Debug.Log("Version List not modified");
                        break;
                    case 404:
                        Debug.Log("Version List not found");
                        break;
                    default:
                        if (!error.Cancelled)
                        {
                            Debug.LogError("Failed to fetch Version list: " + error.Error);
                        }
                        break;
                }
            },
            (ErrorResponse error) => { });
        TalvirioCore.Api.GetAppConfigList(handler, 5f);
    }
    
    /// <summary>
    /// The fetched server time is only logged here, not stored.
    /// </summary>
    private void GetServerTime()
    {
        TalvirioHandler handler = new TalvirioHandler(
            (ITalvirioResponse response) => {
                ServerTimeResponse v = (ServerTimeResponse)response;
                Debug.Log("Current Server Time "+v.currentTime);
            },
            (ErrorResponse error) => {
                switch (error.Code)
                {
                    case 404:
                        Debug.Log("ServerTime not found");
                        break;
                    default:
                        if (!error.Cancelled)
                        {
                            Debug.LogError("Failed to fetch ServerTime: " + error.Error);
                        }
                        break;
                }
            },
            (ErrorResponse error) => { });
        TalvirioCore.Api.GetServerTime(handler, 5f);
    }

    private void BuildPage()
    {
    }

    protected override string GetTitle()
    {
        // An override is shown only while the Overriding-Config flag is set; a stored version
        // string without the flag is ignored.
        if (UserManager.Instance.User.HasFlag("Overriding-Config"))
        {
            return "Current Config Version: " + CurrOverride();
        }

        return "Current Config Version: " + PlatformConstants.GAME_VERSION;
    }

    protected override void Draw()
    {
        DrawElements(Rows, false);
        DrawElements(ConfigRows, true);
    }
}
