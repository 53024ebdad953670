/*
 * Provides the shared layout for admin pages built on Unity's immediate-mode GUI. AdminElement
 * holds one control's type, text, click handler and look, and a page is a list of rows of these.
 * Show sizes everything from the current screen, draws the titled full-screen box and the back and
 * close row, then runs the subclass's Draw inside the page area, which usually calls DrawElements.
 * These GUI calls are only valid during OnGUI.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdminElement {
	public AdminElementType ElementType;
	public string Text;
	public System.Action<AdminElement> Handler;
	public Color? BGColorOverride;
	public int HeightMultiplier;
	public float MaxWidth;
	
	public AdminElement(AdminElementType elementType, string text = "", System.Action<AdminElement> handler = null, Color? bgColorOverride = null, int heightMultiplier = 1, float maxWidth = 0f) {
		ElementType = elementType;
		Text = text;
		Handler = handler;
		BGColorOverride = bgColorOverride;
		HeightMultiplier = heightMultiplier;
		MaxWidth = maxWidth;
	}
}

public abstract class AdminPage {
	private const string CLOSE_TEXT = "X";
	private const string BACK_TEXT = "Back";
	
	private Rect FullScreenDimension;
	private Rect PageDimension;
	private float ElementHeight;
	protected float ElementWidth;
	
	/// <summary>
	/// Kept across calls so a scrollable page keeps its scroll offset from one frame to the next.
	/// </summary>
	private Vector2 ScrollPosition = Vector2.zero;
	
	protected AdminController ati;
	protected AdminController Controller { get { return ati; } }

	public AdminPage(AdminController controller) {
		ati = controller;
	}
	
	#region Public Methods
	
	public void Show() {
		ShowPage();
	}

	#endregion
	
	#region Protected Methods

	protected void ShowPage() {
		ConfigureScreenParams();
		
		GUI.Box(FullScreenDimension, GetTitle());
		
		DrawBackAndCloseButton();
		
		GUILayout.BeginArea(PageDimension);
		
		Draw();
		
		GUILayout.EndArea();
	}
	
	protected abstract string GetTitle();
	
	protected abstract void Draw();
	
	protected void DrawElements(List<List<AdminElement>> elements, bool isScrollable = false) {
		if (isScrollable) 
		{
			ScrollPosition = GUILayout.BeginScrollView(ScrollPosition, false, true);
		}
		
		foreach (List<AdminElement> elementRow in elements) 
		{
			GUILayout.BeginHorizontal();
			
			for (int i = 0; i < elementRow.Count; ++i) 
			{
				AdminElement element = elementRow[ i ];
				// Saved before each element and restored after it, so an override colours only
				// that one control.
				Color defaultGUIBackgroundColor = GUI.backgroundColor;
				
				if (element.BGColorOverride.HasValue) 
				{
					GUI.backgroundColor = element.BGColorOverride.Value;
				}
				
				switch (element.ElementType) 
				{
					case AdminElementType.BUTTON:
						if (element.MaxWidth > 0f)
						{
							// A positive MaxWidth fixes the button's width, and its height is
							// ElementHeight times HeightMultiplier. The handler runs in the same
							// GUI pass that detects the click.
							if (GUILayout.Button(element.Text, GUILayout.Height(ElementHeight * element.HeightMultiplier), GUILayout.Width(element.MaxWidth)))
							{
								GUI.skin.box.wordWrap = true;
								
								element.Handler.Invoke(element);
							}
						}
						else
						{
							if (GUILayout.Button(element.Text, GUILayout.Height(ElementHeight * element.HeightMultiplier)))
							{
								GUI.skin.box.wordWrap = true;
								
								element.Handler.Invoke(element);
							}
						}
						break;
						
					case AdminElementType.TEXT_FIELD:
						// Typed text is written back into the element, which is how text fields
						// pass values to buttons on the same page.
						element.Text = GUILayout.TextField(element.Text, GUILayout.Height(ElementHeight));
						break;
						
					case AdminElementType.TEXT_AREA:
						// The returned text is discarded, so edits in the area are not kept.
						GUILayout.TextArea(element.Text);
						break;

					case AdminElementType.LABEL:
						GUILayout.Label(element.Text);
						break;
				}
				
				if (element.BGColorOverride.HasValue) 
				{
					GUI.backgroundColor = defaultGUIBackgroundColor;
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		if (isScrollable)
		{
			GUILayout.EndScrollView();
		}
	}
	
	protected void DrawBackAndCloseButton() {
		GUILayout.BeginHorizontal();
		
		// Back appears only on sub-pages and returns to HOME. At 1920x1080 the back button is 270
		// wide and 108 high, the gap is 1434 and the close button is 108 square; without Back the
		// gap is 1812.
		if (ati.State != AdminState.OFF && ati.State != AdminState.HOME) {
			if (GUILayout.Button(BACK_TEXT, GUILayout.Height(Screen.height / 10),  GUILayout.Width(Screen.height / 4))) {
				ati.State = AdminState.HOME;
			}
			
			GUILayout.Space(Screen.width - Screen.height / 10 - Screen.height / 10 - Screen.height / 4);
		}
		else {
			GUILayout.Space(Screen.width - Screen.height / 10);
		}
		
		if (GUILayout.Button(CLOSE_TEXT, GUILayout.Height(Screen.height / 10),  GUILayout.Width(Screen.height / 10))) {
			ati.State = AdminState.OFF;
		}
		
		GUILayout.EndHorizontal();
	}

	#endregion

	#region Private Methods

	private void ConfigureScreenParams() {
		FullScreenDimension = new Rect(0, 0, Screen.width, Screen.height);
		// At 1920x1080 the page area starts at (96, 108) and is 1728 by 864. ElementHeight is 135
		// and ElementWidth is 64, which also sets the scrollbar thickness on the shared skin.
		PageDimension = new Rect(Screen.width * 0.05f, Screen.height * 0.1f, Screen.width * 0.9f, Screen.height * 0.8f);
		
		ElementHeight = Screen.height / 8;
		ElementWidth = Screen.width / 30;
		

		GUI.skin.verticalScrollbar.fixedWidth = ElementWidth;
		GUI.skin.verticalScrollbarThumb.fixedWidth = ElementWidth;
		GUI.skin.horizontalScrollbar.fixedHeight = ElementWidth;
		GUI.skin.horizontalScrollbarThumb.fixedHeight = ElementWidth;
	}
	
	#endregion

}
