/*
 * Stays open while the device has no network connection. About once a second, Update checks
 * reachability; once any connection is reported, it logs an event and closes the dialog. Meanwhile
 * it cycles the loading text through one to three trailing dots.
 */
using System;
using UnityEngine;

public class InternetRequiredDialog : DialogView
{
	private const double CHECK_FOR_INTERNET_UP_SEC = 1;
	
	public tk2dTextMesh Text;
	public tk2dTextMesh LoadingText;
	
	private int m_loadingTextState = 1;
	private DateTime m_loadingTextLastUpdate;
	private DateTime m_lastCheckTime;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	public void Init()
	{
		blockingDialog = false;
	}
	
	private void Update()
	{
		// Both timestamps start at DateTime's default value, so the first frame checks at once.
		if( (DateTime.Now - m_lastCheckTime).TotalSeconds > CHECK_FOR_INTERNET_UP_SEC )
		{	
			if( Application.internetReachability != NetworkReachability.NotReachable )
			{
				StatsManager.Instance.QuickEvent( "internetConnectionEstablished", false );
				OnClose();
			}
			m_lastCheckTime = DateTime.Now;
		}
		
		if( LoadingText.gameObject.activeSelf )
		{
			if( (DateTime.Now - m_loadingTextLastUpdate).TotalSeconds > CHECK_FOR_INTERNET_UP_SEC )
			{
				LoadingText.text = "Attempting to connect";
				for( int i=0; i<m_loadingTextState; i++ )
				{
					LoadingText.text += ".";
				}
				m_loadingTextState++;
				if( m_loadingTextState > 3 )
				{
					m_loadingTextState = 1;
				}
				m_loadingTextLastUpdate = DateTime.Now;
			}
		}
	}
	
	private void OnClose()
	{
		Close();
	}
}
