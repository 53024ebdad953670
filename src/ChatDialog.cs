using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MapDot : MonoBehaviour {
  public int Level;

  void Start() {
    StartCoroutine(AnimateDelay());
  }

  IEnumerator AnimateDelay() {
    float timescale = 0.5f;
    if (UserManager.Instance.User.Level.LevelNum > 5) {
      timescale = 5f / (float)UserManager.Instance.User.Level.LevelNum;
    }
    yield return new WaitForSeconds(Level * timescale);
    if (UserManager.Instance.User.Level.LevelNum >= Level) {
      this.GetComponent<tk2dSprite>().SetSprite("lobby_pin_light");
    }
    yield return null;
  }
}

public class ChatMessage : MonoBehaviour {
  public tk2dTextMesh UserName;
  public tk2dTextMesh TimeStamp;
  public tk2dTextMesh Message;
  public tk2dSlicedSprite BG;

  // measured size of this message
  private float m_width;
  private float m_height;

  // padding around the message text
  private float PaddingLeft = 10;
  private float PaddingRight = 10;
  private float PaddingTop = 10;
  private float PaddingBottom = 10;

  // gap between the sender name and the time stamp
  private float SpaceBetweenNameAndTime = 40;
  private float MinWidth = 150;
  private float NamePadding = 7;

  public void Init(ChatMessageData data) {
    UserName.text = data.Sender;
    TimeStamp.text = string.Format("{0:h:mm tt}", DateTime.Now);
    Message.text = data.Message;
    Message.Commit();

    BG.color = new Color(1f, 1f, 1f, 1f);
    switch (data.Type) {
      case ChatMessageData.MessageType.Mine:
        BG.SetSprite("Text_Field_User");
        break;
      case ChatMessageData.MessageType.Normal:
        BG.SetSprite("Text_Field_Guest");
        break;
      case ChatMessageData.MessageType.Moderator:
        BG.SetSprite("Text_Field_Guest");
        BG.color = new Color(0.29411766f, 0.972549f, 0.4745098f, 1f);
        break;
      case ChatMessageData.MessageType.Admin:
        BG.SetSprite("Text_Field_Moderator");
        break;
    }

    // reset the bg so we can measure its scale
    BG.dimensions = new Vector2(100, 100);
    Renderer bgRenderer = BG.GetComponent<Renderer>();
    float scaleFactorX = 100 / bgRenderer.bounds.size.x;
    float scaleFactorY = 100 / bgRenderer.bounds.size.y;

    // size the bg around the message text
    Renderer messageRenderer = Message.GetComponent<Renderer>();
    float targetWidth = PaddingLeft + PaddingRight + messageRenderer.bounds.size.x * scaleFactorX;
    float targetHeight = PaddingTop + PaddingBottom + messageRenderer.bounds.size.y * scaleFactorY;

    // leave room for the name and the time stamp
    float headerWidth = (UserName.GetComponent<Renderer>().bounds.size.x + TimeStamp.GetComponent<Renderer>().bounds.size.x) * scaleFactorX;
    float minWidth = Mathf.Max(MinWidth, headerWidth + SpaceBetweenNameAndTime);
    targetWidth = Mathf.Max(minWidth, targetWidth);

    BG.dimensions = new Vector2(targetWidth, targetHeight);

    m_width = bgRenderer.bounds.size.x * (1f / transform.lossyScale.x);
    m_height = bgRenderer.bounds.size.y * (1f / transform.lossyScale.y) + BG.transform.localPosition.y * -1;
    TimeStamp.transform.localPosition = new Vector3(m_width, 0, -1);
  }

  public float GetWidth() {
    return m_width;
  }

  public float GetHeight() {
    return m_height;
  }
}

public class ChatTextArea : MonoBehaviour {
  // current chat panel height
  private float m_currentContentHeight = 0;

  // all the messages in this panel
  private List<ChatMessage> m_messageObjects = new List<ChatMessage>();

  public void AddMessage(ChatMessageData data, GameObject prefab) {
    // instantiate a new chat message
    GameObject newObj = Util.InstantiateOnParent(prefab, gameObject.transform);
    ChatMessage chatComponent = newObj.GetComponent<ChatMessage>();
    chatComponent.Init(data);

    newObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

    float x = 0;
    switch (data.Type) {
      case ChatMessageData.MessageType.Mine:
        x = 0;
        break;
      case ChatMessageData.MessageType.Normal:
      case ChatMessageData.MessageType.Moderator:
      case ChatMessageData.MessageType.Admin:
        x = 7 - (chatComponent.GetWidth() * chatComponent.transform.localScale.x);
        break;
      default:
        break;
    }

    // position the message appropriately
    newObj.transform.localPosition = new Vector3(x, m_currentContentHeight, 0);

    // update stuff
    m_messageObjects.Add(chatComponent);

    m_currentContentHeight -= chatComponent.GetHeight() * chatComponent.transform.localScale.y;
  }

  public List<ChatMessage> GetMessages() {
    return m_messageObjects;
  }

  public float GetPanelHeight() {
    return m_currentContentHeight * -1;
  }
}

public class ChatUI : MonoBehaviour {

  public enum ChatType {
    Private,
    Public,
  }

  //UI to control shifting chat on and off screen
  [Header("HEADER")]
  public TabSet ChannelTabSet;
  public Tab EmojiButton;
  public tk2dUIItem XButton;
  public GameObject Transform;
  public tk2dTextMesh LoadingText;

  public GameObject PrivateJewel;
  public GameObject PublicJewel;

  public tk2dTextMesh PrivateJewelText;
  public tk2dTextMesh PublicJewelText;

  [Header("SIGN IN PAGE")]
  public GameObject SignInPage;
  public tk2dUITextInput UserNameInput;
  public tk2dUIItem SignInButton;

  [Header("CHAT PAGE")]
  public GameObject ChatPageParent;
  public ChatWindow PrivateChatPage;
  public ChatWindow PublicChatPage;

  [Header("EMOJI PAGE")]
  public GameObject EmojiPage;

  [Header("RESOURCES")]
  public GameObject ChatMessagePrefab;

  // positions to animate between
  private float ChatOpenPosX;
  private float ChatClosePosX = -10;

  // if true, the dialog is open and moved on-screen
  private bool m_isDialogOpen = false;

  // for the loading text
  private int m_loadingTextState = 1;
  private DateTime m_loadingTextLastUpdate;

  // the tween object
  private Holoville.HOTween.Tweener m_tween;

  // Use this for initialization
  void Start () {
    // make sure all the pages are disabled
    SignInPage.gameObject.SetActive(false);
    ChatPageParent.gameObject.SetActive(false);

    // wire buttons
    XButton.OnClick += OnClose;
    SignInButton.OnClick += SetUserName;
    ChannelTabSet.TabClick += OnTabClicked;
    EmojiButton.UIItem.OnClick += OnEmojiButtonClicked;

    // panels
    PrivateChatPage.gameObject.SetActive(false);
    PrivateChatPage.Init(ChatUI.ChatType.Private);

    PublicChatPage.gameObject.SetActive(true);
    PublicChatPage.Init(ChatUI.ChatType.Public);

    ChatManager.Instance.OnNewMessage += UpdateText;

    if (ChatManager.Instance.IsConnected()) {
      Init (null, null);
    } else {
      ChatManager.Instance.OnInit += Init;
    }
  }

  public void Init (object sender, EventArgs e) {
    // default page
    if (ChatManager.Instance.HasUserName()) {
      SignInPage.gameObject.SetActive(false);
      ChatPageParent.gameObject.SetActive(true);
    } else {
      SignInPage.gameObject.SetActive(true);
      ChatPageParent.gameObject.SetActive(false);
    }

    // hide loading text
    LoadingText.gameObject.SetActive(false);

    ChatMessageData data = new ChatMessageData();
    data.Sender = "Admin";
    data.Message = "Welcome to your personal VIP host chat! Send a message to your dedicated host for any questions or comments that you may have.";
    data.Type = ChatMessageData.MessageType.Admin;
    PrivateChatPage.AddMessage(data, ChatMessagePrefab);

    ChatMessageData data2 = new ChatMessageData();
    data2.Sender = "Admin";
    data2.Message = "Welcome to the group chat! Chat with other slots players and also participate in fun events like our Trivia Happy Hour!";
    data2.Type = ChatMessageData.MessageType.Admin;
    PublicChatPage.AddMessage(data2, ChatMessagePrefab);
  }

  // Update is called once per frame
  void Update () {
#if UNITY_ANDROID
    TouchScreenKeyboard keyboard = UserNameInput.GetKeyboard();
#else
    TouchScreenKeyboard keyboard = null;
#endif

    // for some reason when i look for Keycode.Return it doesn't work and i have to check for Return and KeypadEnter
    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || (keyboard != null && keyboard.done && !keyboard.wasCanceled)) {
      if (keyboard != null) {
        keyboard.text = string.Empty;
      }
      if (UserNameInput.Text.Length > 0) {
              SetUserName();
      }
    }

    // updating the number on the jewel notifier
    if (ChatManager.Instance.UnreadPrivateChatCount == 0) {
      if (PrivateJewel != null) {
        PrivateJewel.gameObject.SetActive(false);
      }
    } else if (PrivateJewel != null) {
      PrivateJewel.gameObject.SetActive(true);
      string jewelText = (ChatManager.Instance.UnreadPrivateChatCount > 10 ? "10+" : ChatManager.Instance.UnreadPrivateChatCount.ToString());
      PrivateJewelText.text = jewelText;
    }

    if (ChatManager.Instance.UnreadPublicChatCount == 0) {
      if (PublicJewel != null) {
        PublicJewel.gameObject.SetActive(false);
      }
    } else if (PublicJewel != null) {
      PublicJewel.gameObject.SetActive(true);
      string jewelTextPublic = (ChatManager.Instance.UnreadPublicChatCount > 10 ? "10+" : ChatManager.Instance.UnreadPublicChatCount.ToString());
      PublicJewelText.text = jewelTextPublic;
    }

    // update connecting text
    if (LoadingText.gameObject.activeSelf) {
      if ((DateTime.Now - m_loadingTextLastUpdate).TotalSeconds > 1) {
        LoadingText.text = "Connecting";
        for (int i = 0; i < m_loadingTextState; i++) {
          LoadingText.text += ".";
        }
        m_loadingTextState++;
        if (m_loadingTextState > 3) {
          m_loadingTextState = 1;
        }
        m_loadingTextLastUpdate = DateTime.Now;
      }
    }
  }

  public void OnTabClicked(object sender, TabEventArgs e) {
    if (ChatManager.Instance.IsConnected()) {
      Tab tab = e.Tab;
      if (tab == ChannelTabSet.Tabs[0]) {
        PrivateChatPage.gameObject.SetActive(true);
        PublicChatPage.gameObject.SetActive(false);

        ChatManager.Instance.ResetUnreadCount(false);
        StatsManager.Instance.QuickEvent("GameChat_PrivateChatClicked");
      } else if (tab == ChannelTabSet.Tabs[1]) {
        PrivateChatPage.gameObject.SetActive(false);
        PublicChatPage.gameObject.SetActive(true);

        ChatManager.Instance.ResetUnreadCount(true);
        StatsManager.Instance.QuickEvent("GameChat_PublicChatClicked");
      }
    }
  }

  public void OnEmojiButtonClicked() {
    if (EmojiButton.EnabledState.activeSelf) {
      EmojiButton.Disable();
    } else {
      EmojiButton.Enable();
    }
  }

  public void SetUserName() {
    string userName = UserNameInput.Text.Trim();
    if (userName != string.Empty) {
      ChatManager.Instance.SetUserName(userName);
      UserNameInput.Text = string.Empty;
      SignInPage.gameObject.SetActive(false);
      ChatPageParent.gameObject.SetActive(true);
    }
  }

  public void UpdateText(object sender, ChatEventArgs args) {
    switch(args.Type) {
    case ChatUI.ChatType.Private:
      PrivateChatPage.AddMessage(args.Message, ChatMessagePrefab);
      break;
    case ChatUI.ChatType.Public:
      PublicChatPage.AddMessage(args.Message, ChatMessagePrefab);
      break;
    }
  }

  public void OnClose() {
    Close();
  }

  public void Close(bool animate = true) {
    if (m_tween != null) {
      m_tween.Kill();
    }
    Vector3 pos = Transform.transform.localPosition;
    if (animate) {
      m_tween = Holoville.HOTween.HOTween.To(Transform.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(ChatClosePosX, pos.y, pos.z)));

      StatsManager.Instance.QuickEvent("GameChatClose");
    } else {
      Transform.transform.localPosition = new Vector3(ChatClosePosX, pos.y, pos.z);
    }
    m_isDialogOpen = false;
  }

  public void Open(bool animate = true) {
    if (m_tween != null) {
      m_tween.Kill();
    }
    Vector3 pos = Transform.transform.localPosition;
    if (animate) {
      m_tween = Holoville.HOTween.HOTween.To(Transform.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(ChatOpenPosX, pos.y, pos.z)));

      StatsManager.Instance.QuickEvent("GameChatOpen");
    } else {
      Transform.transform.localPosition = new Vector3(ChatOpenPosX, pos.y, pos.z);
    }
    m_isDialogOpen = true;
    if (PrivateChatPage.gameObject.activeSelf) {
      ChatManager.Instance.ResetUnreadCount(false);
    }
    if (PublicChatPage.gameObject.activeSelf) {
      ChatManager.Instance.ResetUnreadCount(true);
    }

    ChatManager.Instance.Init(this);
  }

  public void Hide() {
    Vector3 pos = Transform.transform.localPosition;
    Transform.transform.localPosition = new Vector3(ChatClosePosX, pos.y, pos.z);
  }

  public bool IsChatOpen() {
    return m_isDialogOpen;
  }
}

public class ChatWindow : MonoBehaviour {
  public tk2dUITextInput ChatMessageInput;
  public tk2dSlicedSprite ChatMessageInputBG;
  public tk2dUIItem ChatMessageButton;

  public tk2dUIScrollableArea MessageArea;
  public ChatTextArea MessageTextArea;

  public tk2dTextMesh LoadingText;

  // padding for the chat message bg sprite
  private float PaddingTop = 10;
  private float PaddingBottom = 10;

  // height of the chat message bg sprite
  private float ChatInputMinHeight = 100.25f;

  // float to fix chat bubbles from appearing too close to center
  private float DistFromCenterOffset = 0.05f;

  // icky code so chat bubbles stop appearing too close to center
  private float m_currentMessageHeight;

  // for keyboard enabling
  private float m_lastKeyboardHeight;

  // scroll area shit for auto scroll
  private float m_scrollAreaLength;

  // channel type for this window
  private ChatUI.ChatType m_type;

  private int m_loadingTextState = 1;
  private DateTime m_loadingTextLastUpdate;
  private bool m_chatStarted = false;

  // Use this for initialization
  void Start () {
    ChatMessageButton.OnClick += OnChatMessageButtonClicked;

    // disable scrolling if we don't have enough content
    m_scrollAreaLength = MessageArea.VisibleAreaLength;
    if (!m_chatStarted) {
      MessageTextArea.gameObject.SetActive(false);
      LoadingText.gameObject.SetActive(true);
    }
  }

  public void Init (ChatUI.ChatType type) {
    m_type = type;
  }

  public void StartWindow () {
    MessageTextArea.gameObject.SetActive(true);
    LoadingText.gameObject.SetActive(false);
    m_chatStarted = true;
  }

  // Update is called once per frame
  void Update () {
#if UNITY_ANDROID
    TouchScreenKeyboard keyboard = ChatMessageInput.GetKeyboard();
#else
    TouchScreenKeyboard keyboard = null;
#endif

    // for some reason when i look for Keycode.Return it doesn't work and i have to check for Return and KeypadEnter
    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || (keyboard != null && keyboard.done && !keyboard.wasCanceled)) {
      if (keyboard != null) {
        keyboard.text = string.Empty;
      }
      if (ChatMessageInput.Text.Length > 0) {
        OnChatMessageButtonClicked();
      }
    }

    if (ChatMessageInput.Text == string.Empty) {
      AdjustMessageInputSize(ChatMessageInput.emptyDisplayLabel, ChatMessageInputBG, m_currentMessageHeight);
    } else {
      AdjustMessageInputSize(ChatMessageInput.inputLabel, ChatMessageInputBG, m_currentMessageHeight);
    }

    // update connecting text
    if (LoadingText.gameObject.activeSelf) {
      if ((DateTime.Now - m_loadingTextLastUpdate).TotalSeconds > 1) {
        LoadingText.text = "Connecting";
        for (int i = 0; i < m_loadingTextState; i++) {
          LoadingText.text += ".";
        }
        m_loadingTextState++;
        if (m_loadingTextState > 3) {
          m_loadingTextState = 1;
        }
        m_loadingTextLastUpdate = DateTime.Now;
      }
    }
  }

  public void AdjustMessageInputSize(tk2dTextMesh textMesh, tk2dSlicedSprite bg, float currentHeight) {
    if (currentHeight != textMesh.GetComponent<Renderer>().bounds.size.y) {
      currentHeight = textMesh.GetComponent<Renderer>().bounds.size.y;

      // scale to reset our dimensions
      bg.dimensions = new Vector2(bg.dimensions.x, 100);

      float ScaleY = bg.GetComponent<Renderer>().bounds.size.y;
      float targetYScaleFactor = 100 / ScaleY;

      // calculate target width based on the size of the text
      float height = textMesh.gameObject.GetComponent<Renderer>().bounds.size.y;
      float scaledHeight = height * targetYScaleFactor;

      float targetHeight = PaddingTop + PaddingBottom + scaledHeight;

      // set new dimensions of the bg
      bg.dimensions = new Vector2(bg.dimensions.x, Mathf.Max(ChatInputMinHeight, targetHeight));
    }
  }

  public void OnChatMessageButtonClicked() {
    string msg = ChatMessageInput.Text;
    if (msg.Trim().Length > 0) {
      switch (m_type) {
      case ChatUI.ChatType.Public:
        ChatManager.Instance.SendOpenText(ChatMessageInput.Text);
        break;
      case ChatUI.ChatType.Private:
        ChatManager.Instance.SendGroupText(ChatMessageInput.Text);
        break;
      }
      ChatMessageInput.Text = string.Empty;
      SlotsAudioManager.Instance.Play(Resources.Load("Audio/ChatMessageSent") as AudioClip);
    }
  }

  public void AddMessage (ChatMessageData data, GameObject prefab) {
    bool shouldUpdateScrollArea = false;
    if (MessageArea.Value == 1 || MessageArea.ContentLength < MessageArea.VisibleAreaLength || data.Type == ChatMessageData.MessageType.Mine) {
      shouldUpdateScrollArea = true;
    }
    MessageTextArea.AddMessage(data, prefab);
    MessageArea.ContentLength = MessageTextArea.GetPanelHeight();

    if (shouldUpdateScrollArea) {
      MessageArea.Value = 1f;
    }

    if (data.Type == ChatMessageData.MessageType.Normal) {
      // play a sound
      SlotsAudioManager.Instance.Play(Resources.Load("Audio/ChatMessageReceived") as AudioClip);
    }
  }
}
