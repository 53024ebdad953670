/*
 * Shows the player's mailbox as a scrolling list of cells, one per mail item. Init asks
 * MailboxManager for mail with Populate as the callback, separately marks all mail read on the
 * server, and logs open events tagged with the caller-supplied source. Populate clears earlier
 * cells, then either shows a status message in the Loading object or lays out new cells in the
 * scroll area's content container and resizes the scroll area. Close reuses the source kept by
 * Init for its close event.
 */
using UnityEngine;
using System.Collections.Generic;
using Talvirio.Api;

public class MailboxDialog : DialogView 
{
    public tk2dUIItem CloseButton;
    public tk2dUIScrollableArea ScrollArea;
    public MailboxCellStyled MailboxCellPrefab;
    public MailboxCellStyled LocalMailboxCellPrefab;
    public GameObject Loading;

    public string m_source;
    /// <summary>
    /// Cells created by the latest Populate. ClearDisplay destroys their game objects, and Populate
    /// then replaces the list with a new one.
    /// </summary>
    private List<MailboxCellStyled> MailboxCells;
    const int CellSpaceY = 160; //change this based on size of your background

	void Start ()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += Close;
        }
	}

    /// <summary>
    /// Populate is handed to RequestMail rather than called here, so the list is built from
    /// whatever the manager reports when it calls back. The ReadAllMail handlers are empty, so its
    /// success, error and timeout results are ignored.
    /// </summary>
    public void Init(string source)
    {
        MailboxManager.Instance.RequestMail(Populate);
        TalvirioCore.Api.ReadAllMail(new TalvirioHandler(
            response => { },
            response => { },
            response => { }
        ));
        StatsManager.Instance.QuickEvent("mailboxDialogView");
        m_source = source;
        // The Piv events are sent only when the user's PivDataPipeline experiment value is above
        // zero.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "mailbox_open", new Dictionary<string, object> {
                { "domain", source }
            });
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", source },
                { "kingdom", "mailbox" },
                { "phylum", "open" }
            });
        }
    }

    /// <summary>
    /// Loading is turned on before the empty check, so it shows even when there are no cells to
    /// remove. Null entries are skipped, including cells Unity has already destroyed, since those
    /// compare equal to null.
    /// </summary>
    public void ClearDisplay()
    {
        // clear out mailbox cells
        if (Loading != null) {
            Loading.SetActive(true);
        }
        if (MailboxCells == null || MailboxCells.Count == 0) {
            return;
        }
        foreach (MailboxCellStyled m in MailboxCells)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
    }

    public void Populate()
    {
        ClearDisplay();
        
        tk2dTextMesh loadingText = null;
        if (Loading != null)
        {
            loadingText = Loading.GetComponentInChildren<tk2dTextMesh>();
            // A missing scroll area or content container ends the method here with a retry message
            // only when Loading has a text mesh. Otherwise execution continues.
            if (ScrollArea == null || ScrollArea.contentContainer == null)
            {
                if (loadingText != null)
                {
                    Loading.SetActive(true);
                    loadingText.text = "Please try again later.";
                    return;
                }
            }
        }

        MailboxStatus status = MailboxManager.Instance.GetStatus();
        // A manager that was never initialized or that timed out is reported as having no
        // messages, and the scroll area is left untouched.
        if (status == MailboxStatus.NonInitialized || status == MailboxStatus.Timeout)
        {
            if (Loading != null && loadingText != null)
            {
                Loading.SetActive(true);
                loadingText.text = "No Messages Available.";
            }
        }
        else
        {
            List<Mail> mail = MailboxManager.Instance.GetMail();
            MailboxCells = new List<MailboxCellStyled>();

            bool mailExists = mail != null && mail.Count > 0;
            bool flippyAvailable = UserManager.Instance.CanGetGiftFromRocket();

            if (mailExists)
            {
                for (int i = 0; i < mail.Count; i++)
                {
                    // LocalMail items get the local prefab and all others get the standard one. If
                    // the cast fails, cell is null and that item is skipped, but its index still
                    // reserves a slot in the layout.
                    MailboxCellStyled cell = Instantiate((
                        mail[i] is LocalMail ? LocalMailboxCellPrefab : MailboxCellPrefab), Vector3.zero, Quaternion.identity) as MailboxCellStyled;
                    if (cell == null)
                    {
                        continue;
                    }

                    cell.transform.parent = ScrollArea.contentContainer.transform;
                    // Cells stack downward by CellSpaceY: item 0 sits at y 0, item 1 at -160, item
                    // 2 at -320.
                    cell.transform.localPosition = new Vector3(0, (i * -CellSpaceY));
                    cell.Populate(this, mail[i]);
                    MailboxCells.Add(cell);
                }

                if (Loading != null)
                {
                    Loading.SetActive(false);
                }

                // Content length is measured after all cells are parented, so scrolling covers the
                // whole list. In the empty case below it is set to 0.
                ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
            }
            else
            {
                if (Loading != null && loadingText != null)
                {
                    Loading.SetActive(true);
                    loadingText.text = "Mailbox empty.";
                }

                ScrollArea.ContentLength = 0;
            }
        }
    }

    public override void Close()
    {
        StatsManager.Instance.QuickEvent("mailboxDialogClose");
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", this.m_source },
                { "kingdom", "mailbox" },
                { "phylum", "close" }
            });
        }
        base.Close();
    }
}
