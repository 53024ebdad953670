/*
 * Builds an admin page that lists captured log entries and can send them by email. The constructor
 * builds fixed rows of filter toggles and an email field with a send button, then fills LogRows
 * from the logger. Draw rebuilds LogRows when a toggle has set ForceCheck or more than a second
 * has passed, and draws the fixed rows followed by the log rows in one scroll view. Clicking an
 * entry stores its position in FocusIndex and rebuilds, which puts the entry's full text under its
 * button.
 */
using Talvirio.Api;
using Talvirio.Api.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

public class AdminLogPage : AdminPage 
{
	private const string LOG_TITLE = "Logs";
	private const bool LOG_COLLAPSE = true;
	/// <summary>
	/// Chooses the source for both the list and the email: true walks LogStrings, false walks
	/// LogOrder and looks up each entry's text by that entry's Value.
	/// </summary>
	private bool CollapsedLogs = true;
	
	private AdminLogger Logger;
	private List<List<AdminElement>> Rows;
	
	private bool ViewErrorLogs;
	private bool ViewNormalLogs;

	private string Email = "test@studio.example";
	private List<List<AdminElement>> LogRows;
	
	/// <summary>
	/// Set by SetLogRows; Draw rebuilds the log rows once more than a second has passed since this
	/// time, or at once when ForceCheck is set.
	/// </summary>
	private DateTime LastChecked;
	private bool ForceCheck;

	private string FocusError;
	/// <summary>
	/// Position of the expanded entry in the walked collection, or -1 for none. SetLogRows counts
	/// every entry, filtered or not, so this matches what IndexOf returns.
	/// </summary>
	private int FocusIndex = -1;
	
	public AdminLogPage(AdminController controller, AdminLogger logger) : base(controller) 
	{
		Logger = logger;
		
		Rows = new List<List<AdminElement>>();
		
		// Both view flags start false, so no log rows appear until one is turned on. Each toggle
		// flips its flag, rewrites its own label and sets ForceCheck so the next Draw rebuilds the
		// list.
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "Errors (" + (ViewErrorLogs ? "On" : "Off") + ")", 
				handler: (AdminElement element) => {
					ViewErrorLogs = !ViewErrorLogs;
					element.Text = "Errors (" + (ViewErrorLogs ? "On" : "Off") + ")";
					ForceCheck = true;
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "Logs (" + (ViewNormalLogs ? "On" : "Off") + ")", 
				handler: (AdminElement element) => {
					ViewNormalLogs = !ViewNormalLogs;
					element.Text = "Logs (" + (ViewNormalLogs ? "On" : "Off") + ")";
					ForceCheck = true;
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "Collapsed Logs (" + (CollapsedLogs ? "On" : "Off") + ")", 
				handler: (AdminElement element) => {
					CollapsedLogs = !CollapsedLogs;
					element.Text = "Collapsed Logs (" + (CollapsedLogs ? "On" : "Off") + ")";
					ForceCheck = true;
				}
			)
		});

		AdminElement email = new AdminElement(
			AdminElementType.TEXT_FIELD, text: Email
		);

		Rows.Add(
			new List<AdminElement> {
				email,
				new AdminElement(AdminElementType.BUTTON, 
					text: "Email Unity Logs", 
					handler: (AdminElement element) => {
						string logParam = String.Empty;
						
						// Collapsed mode joins every key with its value; otherwise each ordered
						// entry's Value serves as both the heading and the key for its text.
						if (CollapsedLogs) 
						{
							logParam = Logger.LogStrings.Aggregate(String.Empty, (string current, KeyValuePair<string, string> log) => {
								return current + "\n" + log.Key + "\n" + log.Value + "\n";
							});
						} 
						else 
						{
							foreach (KeyValuePair<int, string> logData in Logger.LogOrder) 
							{
								string log = Logger.LogStrings[ logData.Value ];
								
								logParam = logParam + "\n" + logData.Value + "\n" + log + "\n";
							}
						}

						// The whole log text is escaped so that it stays a single body parameter
						// of the mailto link.
						string body = "&body=" + Util.EscapeURL(logParam);
						// The text field writes typed text back into email.Text, so the address
						// used is whatever the field holds at click time.
						string mailTo = "mailto:" + email.Text + "?subject=Error%20Logs" + body + "%0D%0A";
						Util.OpenURL(mailTo);
					}
				)
			}
		);
		
		SetLogRows();
	}

	#region AdminPage Implementation
	
	protected override string GetTitle() 
	{
		return LOG_TITLE;
	}
	
	protected override void Draw() 
	{
		if (ForceCheck || DateTime.Now > LastChecked.AddSeconds(1))
		{
			SetLogRows();

			ForceCheck = false;
		}
		
		// ToList copies the combined rows, so a log button that calls SetLogRows during this pass
		// replaces LogRows without disturbing the list being drawn.
		DrawElements(Rows.Concat(LogRows).ToList(), isScrollable: true);
	}

	#endregion

	#region Private Methods

	private void SetLogRows() 
	{
		LogRows = new List<List<AdminElement>>();
		
		int i = 0;
		if (CollapsedLogs) 
		{
			foreach (KeyValuePair<string, string> log in Logger.LogStrings) 
			{
				// Normal view shows every entry, errors included; error view alone shows only
				// entries of type Error. Example: with A (Log) and B (Error) and only errors on, A
				// is skipped at i=0, B is drawn at i=1, and clicking B sets FocusIndex to 1.
				if (ViewNormalLogs || (ViewErrorLogs && Logger.LogTypes[ log.Key ] == UnityEngine.LogType.Error)) 
				{
					LogRows.Add(new List<AdminElement> {
						new AdminElement(AdminElementType.BUTTON, 
							text: log.Key, 
							handler: (AdminElement element) => {
								FocusIndex = Logger.LogStrings.IndexOf(log);
								
								SetLogRows();
							},
							bgColorOverride: Logger.LogTypes[ log.Key ] == UnityEngine.LogType.Error && ViewErrorLogs ? UnityEngine.Color.red : (UnityEngine.Color?)null,
							heightMultiplier: 1,
							maxWidth: UnityEngine.Screen.width / 1.2f
						)
					});
					
					// Error entries are tinted red only while error view is on. The full text goes
					// in its own row directly under the focused entry's button.
					if (FocusIndex == i) 
					{
						LogRows.Add(
							new List<AdminElement> {
								new AdminElement(AdminElementType.TEXT_AREA, 
									text: log.Value, 
									bgColorOverride: Logger.LogTypes[ log.Key ] == UnityEngine.LogType.Error && ViewErrorLogs ? UnityEngine.Color.red : (UnityEngine.Color?)null
								)
							}
						);
					}
				}
				
				i++;
			}
		} 
		else 
		{
			foreach (KeyValuePair<int, string> logData in Logger.LogOrder) 
			{
				if (ViewNormalLogs || (ViewErrorLogs && Logger.LogTypes[ logData.Value ] == UnityEngine.LogType.Error)) 
				{
					LogRows.Add(new List<AdminElement> {
						new AdminElement(AdminElementType.BUTTON, 
							text: logData.Value, 
							handler: (AdminElement element) => {
								FocusIndex = Logger.LogOrder.IndexOf(logData);
								
								SetLogRows();
							},
							bgColorOverride: Logger.LogTypes[ logData.Value ] == UnityEngine.LogType.Error && ViewErrorLogs ? UnityEngine.Color.red : (UnityEngine.Color?)null,
							heightMultiplier: 1,
							maxWidth: UnityEngine.Screen.width / 1.2f
						)
					});
					
					if (FocusIndex == i) 
					{
						LogRows.Add(
							new List<AdminElement> {
								new AdminElement(AdminElementType.TEXT_AREA, 
									text: Logger.LogStrings[ logData.Value ], 
									bgColorOverride: Logger.LogTypes[ logData.Value ] == UnityEngine.LogType.Error && ViewErrorLogs ? UnityEngine.Color.red : (UnityEngine.Color?)null
								)
							}
						);
					}
				}
				
				i++;
			}
		}
		
		LastChecked = DateTime.Now;
	}

	#endregion
}
